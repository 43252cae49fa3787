/*
 * Shows a banner describing a table reconnect: the chips gained or lost in the hand and the
 * player's current chip total. ShowBanner asks the popup factory to build the prefab. In the
 * creation callback it clears other non-error popups, tags the banner as an error popup, fills its
 * labels through Initialize and logs a view counter. The more-details, close and timed paths each
 * log a tracking counter whose class depends on the reconnect case, so they rely on Initialize
 * having set reconnectInfo.
 */
namespace Wellezo.Poker.UI.Popups
{
    using UnityEngine;
    using Wellezo.Casino;
    using Wellezo.Casino.Tracking.ZTrack;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.UI.Popups;
    using Wellezo.Casino.Utility;
    using Wellezo.Casino.Utility.DeviceInformation;
    using Wellezo.Poker.Auth;
    using Wellezo.Poker.Unity.Table;

    public class TableReconnectedUnreachableProtectBanner : BannerPopup
    {
        private const string PopupPrefabName = "TableReconnectedUnreachableProtectBanner";

        [SerializeField]
        private GameObject handCompletedLearnMore;

        [SerializeField]
        private UILabel chipsDeltaLabel;

        [SerializeField]
        private UILabel chipsDeltaAmountLabel;

        [SerializeField]
        private Color chipsDeltaPositiveColor;

        [SerializeField]
        private string chipsDeltaPositiveLabelText;

        [SerializeField]
        private string chipsDeltaNegativeLabelText;

        [SerializeField]
        private UILabel chipsTotalAmountLabel;

        /// <summary>
        /// Set by Initialize and read by every tracking call; null until Initialize runs.
        /// </summary>
        private UnreachableProtectTableReconnectInfo reconnectInfo;

        private void Awake()
        {
            // Validates the serialized labels and label texts before Initialize writes to them.
            AssertTrue(this.chipsDeltaLabel != null, "TableReconnectedUnreachableProtectBanner=\"{0}\" is missing required chipsDeltaLabel", this.gameObject.name);
            AssertTrue(this.chipsDeltaAmountLabel != null, "TableReconnectedUnreachableProtectBanner=\"{0}\" is missing required chipsDeltaAmountLabel", this.gameObject.name);
            AssertTrue(!string.IsNullOrEmpty(this.chipsDeltaPositiveLabelText), "TableReconnectedUnreachableProtectBanner=\"{0}\" is missing required chipsDeltaPositiveLabelText", this.gameObject.name);
            AssertTrue(!string.IsNullOrEmpty(this.chipsDeltaNegativeLabelText), "TableReconnectedUnreachableProtectBanner=\"{0}\" is missing required chipsDeltaNegativeLabelText", this.gameObject.name);
            AssertTrue(this.chipsTotalAmountLabel != null, "TableReconnectedUnreachableProtectBanner=\"{0}\" is missing required chipsTotalAmountLabel", this.gameObject.name);
        }

        private void Initialize(UnreachableProtectTableReconnectInfo reconnectInfo)
        {
            AssertTrue(reconnectInfo != null, "Initialize, reconnectInfo is null", PopupPrefabName);
            this.reconnectInfo = reconnectInfo;

            // A delta of 0 is shown with the positive label and color,
            // since there is no positive/negative indicator on the 0.
            if (reconnectInfo.handChipsDelta >= 0)
            {
                this.chipsDeltaLabel.text = this.chipsDeltaPositiveLabelText.ZLocalize();
                // Only the positive branch sets a color; a negative delta keeps whatever color the
                // amount label already has.
                this.chipsDeltaAmountLabel.color = this.chipsDeltaPositiveColor;
            }
            else
            {
                this.chipsDeltaLabel.text = this.chipsDeltaNegativeLabelText.ZLocalize();
            }

            // The sign is carried by the label text, so the amount shows only the magnitude; for
            // example, -2500 is formatted from 2500.
            long chips = System.Math.Abs(reconnectInfo.handChipsDelta);
            this.chipsDeltaAmountLabel.text = StringFormatUtility.FormatLongForShortCurrency(chips);

            Wellezo.Casino.Auth.User user = Wellezo.Casino.CasinoApp.instance.user;
            AssertTrue(user != null, "Initialize, user is null", PopupPrefabName);
            PokerUserData pokerUserData = user.userData as PokerUserData;
            AssertTrue(pokerUserData != null, "Initialize, pokerUserData is null", PopupPrefabName);
            // The total comes from the signed-in user's poker data, not from reconnectInfo.
            this.chipsTotalAmountLabel.text = StringFormatUtility.FormatLongForShortCurrency(pokerUserData.totalChips);

            // The learn-more element keeps its prefab state only for the HandComplete case; every
            // other case hides it.
            if (this.reconnectInfo.reconnectCase != UnreachableProtectReconnectCase.HandComplete)
            {
                this.handCompletedLearnMore.SetActive(false);
            }
        }

        public void MoreDetailsButtonPressed()
        {
            // Only logs a click counter; the banner is not dismissed here.
            LogCounter(reconnectInfo.reconnectCase, ZTrackConst.Genus.click);
        }

        public void CloseButtonPressed()
        {
            LogCounter(reconnectInfo.reconnectCase, ZTrackConst.Genus.close);
            this.Dismiss();
        }

        public void TimedSelfDestruct()
        {
            // Logs auto_close rather than close, then dismisses the same way the close button
            // does.
            LogCounter(reconnectInfo.reconnectCase, ZTrackConst.Genus.auto_close);
            this.Dismiss();
        }

        /// <summary>
        /// Maps the reconnect case to a tracking class and sends one flow counter under the
        /// disconnect banner kingdom, with the app version as the family. An unknown case logs an
        /// error and sends nothing.
        /// </summary>
        private static void LogCounter(UnreachableProtectReconnectCase reconnectCase, ZTrackConst.Genus trackGenus)
        {
            ZTrackConst.Class trackClass;
            switch (reconnectCase)
            {
                case UnreachableProtectReconnectCase.HandComplete:
                    trackClass = ZTrackConst.Class.seated_bp;
                    break;
                case UnreachableProtectReconnectCase.HandCompleteSpectating:
                    trackClass = ZTrackConst.Class.spectate_bp;
                    break;
                case UnreachableProtectReconnectCase.HandInProgress:
                    trackClass = ZTrackConst.Class.seated_bp_same_hand;
                    break;
                default:
                    Log.instance.Error("Unknown track class for case={0}, will not log for genus=\"{1}\"", reconnectCase, trackGenus);
                    return;
            }

            new ZTrackReport()
            .Counter(ZTrackConst.Counter.flow)
            .Kingdom(ZTrackConst.Kingdom.disconnect_banner)
            .Phylum(ZTrackConst.Phylum.holdem)
            .Class(trackClass)
            .Family(DeviceInfo.currentDevice.appVersion.ToString())
            .Genus(trackGenus)
            .Report();
        }

        public static void ShowBanner(UnreachableProtectTableReconnectInfo reconnectInfo)
        {
            if (reconnectInfo == null)
            {
                // A null argument logs an error and creates nothing.
                Log.instance.Error("Called ShowBanner with null reconnectInfo, ignoring");
                return;
            }

            // The banner is configured inside the creation callback, so Initialize and the view
            // counter wait until the factory delivers the object.
            PopupFactory.instance.CreateBanner(PopupPrefabName, (GameObject popup) =>
            {
                TableReconnectedUnreachableProtectBanner banner = popup.GetComponent<TableReconnectedUnreachableProtectBanner>();
                if (banner != null)
                {
                    // Runs only when the created prefab carries this component.
                    PopupManager.instance.popupDisplayer.ClearAllNonErrorPopups();
                    banner.SetMetadata("errorPopup", "true");
                    banner.Initialize(reconnectInfo);
                    LogCounter(reconnectInfo.reconnectCase, ZTrackConst.Genus.view);
                }
                else
                {
                    // A prefab without this component only records a fail counter.
                    LogCounter(reconnectInfo.reconnectCase, ZTrackConst.Genus.fail);
                }
            });
        }
    }
}
