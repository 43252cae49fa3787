/*
 * Shows a banner after a table reconnect that explains what happened to the player's seat. The
 * static ShowBanner entry point filters out cases that need no banner and creates the banner
 * through the popup factory. In the creation callback it clears other non-error popups, replaces
 * the case with the tournament case when the user is at such a table, and initializes the banner.
 * Initialize picks one of two inspector layouts and sets the localized body text. The action
 * button then offers the first free seat or a new table. Each view, click, close, auto-close and
 * failed creation is reported through LogCounter, which maps the reconnect case to a tracking
 * class.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity.Localization;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Unity.Table;
using UnityEngine;
using Wellezo.Poker;
using Wellezo.Poker.Features.Mtt;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Popups {
    /// <summary>
    /// Groups the inspector references for one banner variant, one with an action button and one
    /// without. Only the chosen variant's root is activated.
    /// </summary>
    [System.Serializable]
    public class TableReconnectedBannerLayout {
        public GameObject topLevelGameObject;
        public UILabel bodyLabel;

        /// <summary>
        /// Only logs missing references; execution continues, so a missing field still fails later
        /// when the layout is used.
        /// </summary>
        public void ValidateInspectorFields() {
            if (null == this.topLevelGameObject) {
                API.Log.Error("TableReconnectBannerLayout.ValidateInspectorFields encountered invalid top level game object, must be set through editor");
            }

            if (null == this.bodyLabel) {
                API.Log.Error("TableReconnectedBannerLayout.ValidateInspectorFields encountered invalid body label, must be set in editor");
            }
        }
    }

    public class TableReconnectedBanner : BannerPopup {
        private const string ReconnectedPopupName = "TableReconnectedBanner";
        private const int VacantSeatUnavailable = -1;
        private const string MttTableReconnectTextKey = "tableReconnectedPopup.mttTable.body";

        [SerializeField] private TableReconnectedBannerLayout buttonLayout;

        [SerializeField] private TableReconnectedBannerLayout noButtonLayout;

        [SerializeField, RequireField] private string localizationKeySeated;

        [SerializeField, RequireField] private string localizationKeyStoodUp;

        [RequireField]
        [SerializeField] private string localizationKeyStanding;

        private TableReconnectedBannerLayout targetLayout;
        private ReconnectCase reconnectCase;

        /// <summary>
        /// Display the disconnected banner informing the user why they were disconnected.
        /// </summary>
        /// <param name="reconnectInfo">information about why the banner is being displayed</param>
        public static void ShowBanner(TableReconnectInfo reconnectInfo) {
            if (null == reconnectInfo) {
                API.Log.Error("ShowBanner called with null reconnectInfo, ignoring");
                return;
            }

            // None means the reconnect needs no explanation, so no banner is created.
            if (reconnectInfo.reconnectCase == ReconnectCase.None) {
                return;
            }

            MttFeature mttFeature = CasinoApp.instance.features.GetCached<MttFeature>("MttFeature");
            // No banner is created when a tournament feature is cached and not in progress while
            // the user is at a tournament table. If the feature is not cached, this check does not
            // stop the banner.
            if (mttFeature != null && !mttFeature.isInProgress && ServerInformation.IsUserAtMttTable()) {
                return;
            }

            PopupFactory.instance.CreateBanner(
                ReconnectedPopupName,
                delegate (GameObject popup) {
                    TableReconnectedBanner reconnectedBanner = popup.GetComponent<TableReconnectedBanner>();

                    if (null != reconnectedBanner) {
                        // Clears other non-error popups and then marks this banner as an error
                        // popup, so later non-error clears can leave it in place.
                        PopupManager.instance.popupDisplayer.ClearAllNonErrorPopups();
                        reconnectedBanner.SetMetadata("errorPopup", "true");
                        ReconnectCase reconnectCaseToShow = reconnectInfo.reconnectCase;
                        // Being at a tournament table overrides whatever case was reported, so for
                        // example SameTableStoodUp becomes MttTable.
                        if (ServerInformation.IsUserAtMttTable()) {
                            reconnectCaseToShow = ReconnectCase.MttTable;
                        }
                        reconnectedBanner.Initialize(reconnectCaseToShow);

                        LogCounter(reconnectCaseToShow, ZTrackConst.Genus.view);
                    } else {
                        // A created object without this component is reported as a failed view
                        // using the original, unadjusted case.
                        LogCounter(reconnectInfo.reconnectCase, ZTrackConst.Genus.fail);
                    }
                });
        }

        private static void LogCounter(ReconnectCase reconnectCase, ZTrackConst.Genus trackGenus) {
            ZTrackConst.Class trackClass;

            // Both seated cases share one class. MttTable, None and any other value fall to the
            // default branch, which logs an error and sends nothing.
            switch (reconnectCase) {
            case ReconnectCase.SameTableStillSeated:
            case ReconnectCase.NewTable:
                trackClass = ZTrackConst.Class.seated;
                break;

            case ReconnectCase.SameTableStillStanding:
                trackClass = ZTrackConst.Class.spectate;
                break;

            case ReconnectCase.SameTableStoodUp:
                trackClass = ZTrackConst.Class.stood_up;
                break;
                
            default:
                API.Log.Error("Unknown track class for case={0}, will not log for genus=\"{1}\"", reconnectCase, trackGenus);
                return;
            }

            new ZTrackReport()
                .Counter(ZTrackConst.Counter.flow)
                .Kingdom(ZTrackConst.Kingdom.disconnect_banner)
                .PhylumStrict(Wellezo.Poker.StatTracking.ZTrackUtil.CurrentLocation())
                .Class(trackClass)
                .Family(Casino.Utility.DeviceInformation.DeviceInfo.currentDevice.appVersion.ToString())
                .Genus(trackGenus)
                .Report();
        }

        #region Unity

        /// <summary>
        /// Checks both layouts at wake because the reconnect case, and so the layout that will be
        /// used, is not known until Initialize runs.
        /// </summary>
        public void Awake() {
            this.buttonLayout.ValidateInspectorFields();
            this.noButtonLayout.ValidateInspectorFields();
        }

        #endregion

        #region TableReconnectedBanner

        /// <summary>
        /// The case must be stored before the two setup calls, because both switch on it. The
        /// layout must be chosen before the labels, because the labels write into the chosen
        /// layout's body label.
        /// </summary>
        public void Initialize(ReconnectCase reconnectCase) {
            this.reconnectCase = reconnectCase;
            this.InitializeContentLayout();
            this.InitializeLabels();
        }

        public void ActionButtonPressed() {
            // A free seat opens a buy-in for it; otherwise the user is sent to table selection.
            // Either way a click is counted and the banner closes.
            int seatNumber = this.GetVacantSeatNumber();
            if (VacantSeatUnavailable != seatNumber) {
                PopupFactory.instance.CreateBuyInPopup(seatNumber);
            } else {
                SelectNewTable();
            }
            LogCounter(this.reconnectCase, ZTrackConst.Genus.click);
            this.Dismiss();
        }

        public void CloseButtonPressed() {
            LogCounter(this.reconnectCase, ZTrackConst.Genus.close);
            this.Dismiss();
        }

        /// <summary>
        /// Counted as an automatic close, so timed dismissals are kept separate from user closes.
        /// </summary>
        public void TimedSelfDestruct() {
            LogCounter(this.reconnectCase, ZTrackConst.Genus.auto_close);
            this.Dismiss();
        }

        #endregion

        #region PrivateCode

        private void InitializeContentLayout() {
            // Only the two standing cases get the layout with the action button, since they are
            // the cases where sitting down or moving tables applies.
            switch (this.reconnectCase) {
            case ReconnectCase.SameTableStillStanding:
            case ReconnectCase.SameTableStoodUp:
                this.targetLayout = this.buttonLayout;
                break;
            default:
                this.targetLayout = this.noButtonLayout;
                break;
            }

            // Only the chosen root is turned on here; the other layout's root is left in whatever
            // state it already had.
            this.targetLayout.topLevelGameObject.SetActive(true);
        }

        private void InitializeLabels() {
            // A case not listed below, such as None, leaves the body empty.
            string localizedBodyText = string.Empty;

            switch (this.reconnectCase) {
            case ReconnectCase.SameTableStillSeated:
                localizedBodyText = this.localizationKeySeated.ZLocalize();
                break;

            case ReconnectCase.SameTableStillStanding:
            // A new table shares the standing text, even though it is grouped with the seated case
            // for tracking.
            case ReconnectCase.NewTable:
                localizedBodyText = this.localizationKeyStanding.ZLocalize();
                break;

            case ReconnectCase.SameTableStoodUp:
                localizedBodyText = this.localizationKeyStoodUp.ZLocalize();
                break;

            case ReconnectCase.MttTable:
                // The tournament text uses a fixed key rather than an inspector field.
                localizedBodyText = MttTableReconnectTextKey.ZLocalize();
                break;
            }

            this.targetLayout.bodyLabel.text = localizedBodyText;
        }

        /// <summary>
        /// Returns the lowest seat index with no player, or -1 when the user is already seated, the
        /// table has no config, seating is not allowed, or every seat is taken. For example, with
        /// seats 0 and 1 filled and 2 empty, it returns 2.
        /// </summary>
        private int GetVacantSeatNumber() {
            int seatNumber = VacantSeatUnavailable;

            CasinoApp casinoApp = CasinoApp.instance;

            PokerTableFeature tableFeature = casinoApp.features.GetCached<PokerTableFeature>("PokerTableFeature");

            Casino.Unity.Behavior.AssertTrue(null != tableFeature, "GetVacantSeatNumber, table feature is null", ReconnectedPopupName);

            // Do not do anything if this player is already seated or
            // if the player is standing, but the table config does not support
            // seat changing.  Needed to prevent user from causing a disconnect
            // that would require seating back into the same seat you are already at.
            if (tableFeature.table.isUserSeated ||
                (null == tableFeature.table.config) ||
                (!tableFeature.table.config.canManuallySit)) {
                return seatNumber;
            }

            // Stops at the first empty seat, so lower seat numbers are always preferred.
            for (int iSeat = 0, seatCount = tableFeature.GetNumberOfSeats(); iSeat < seatCount; iSeat += 1) {
                if (null == tableFeature.table.GetPlayerBySeat(iSeat)) {
                    seatNumber = iSeat;
                    break;
                }
            }

            return seatNumber;
        }

        private void SelectNewTable() {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            Casino.Unity.Behavior.AssertTrue(null != tableFeature, "SelectNewTable, tableFeature is null", ReconnectedPopupName);

            // Without a table config, nothing is opened and the banner simply closes after the
            // click is counted.
            TableConfiguration currentTableConfig = tableFeature.table.config;
            if (null == currentTableConfig) {
                return;
            }

            ServerInformation.ServerType serverType = currentTableConfig.tableServerType;
            // Only hold'em tables open a table selector. Other server types fall through the
            // switch, so nothing is opened.
            switch (serverType) {
            case ServerInformation.ServerType.HOLDEM:
                PopupFactory.instance.CreatePopup(Wellezo.Poker.UI.Screens.SelectNewTableScript.GetHoldemSelectorPopupName());
                break;
            }
        }

        #endregion
    }
}
