/*
 * Menu button that opens a table selector popup, offered only at tables whose server type is
 * neither SitNGo nor Shootout. isValid checks the current table, and OnPress acts on a press
 * inside the button: for a Normal table it opens a selector whose popup name depends on a lever,
 * then records a ZTrack click counter for the table menu. If the game mode or table description
 * can't be found, a failed-call report is sent instead of the counter. Every press, inside or not,
 * is then passed to the base menu handling.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using Wellezo.Poker.Smartfox;


namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// SelectNewTable class to open a new Table Selector
    /// </summary>
    public class SelectNewTableScript : BaseBackMenuScript
    {
        /// <summary>
        /// The two popup names GetHoldemSelectorPopupName picks between.
        /// </summary>
        public const string HoldemTableSelector = "HoldemTableSelectorPopup";
        public const string HoldemTableSelectorOld = "HoldemTableSelectorPopupOld";

        /// <summary>
        /// Lever key; when it reads true the newer selector popup is used.
        /// </summary>
        public const string HoldemLeverName = "feature.UnifiedClient.UseAutoRebuyTopoff";

        /// <summary>
        /// Checks if table is a valid table
        /// </summary>
        /// <returns>bool returns true if table is valid</returns>
        public override bool isValid()
        {

            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");

            // With no table loaded yet, the menu entry is reported invalid.
            if (tableFeature.table == null)
            {
                return false;
            }

            ServerInformation.ServerType serverType = tableFeature.table.config.tableServerType;

            // SitNGo and Shootout tables return false; every other server type, Normal included,
            // is valid.
            if (serverType == ServerInformation.ServerType.SitNGo || serverType == ServerInformation.ServerType.Shootout)
            {
                return false;
            }

            return true;
        }

        public override void OnPress(bool isDown)
        {
            if(this.PressInsideSelf(isDown))
            {
                PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
                Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");

                TableConfiguration currentTable = tableFeature.table.config;
                ServerInformation.ServerType serverType = currentTable.tableServerType;

                // Only a Normal table opens a popup; other server types still fall through to the
                // tracking below.
                switch (serverType) 
                {
                case ServerInformation.ServerType.Normal:
                {
                    Singleton<PopupFactory>.instance.CreatePopup(GetHoldemSelectorPopupName(), delegate(GameObject popup) {}, false);
                    break;
                }
                }

                bool zTrackFailed = false;

                string kingdom = "table";
                string genus = "menu";

                string phylumStrict = ZTrackUtil.CurrentGameMode();
                string classStrict = null;
                string valStrict = null;

                string milestone = "select_table";
                string action = "click";

                // A missing game mode or table description marks tracking as failed; the failure
                // report still carries whatever fields were found, with null for the rest.
                if(phylumStrict == null)
                    zTrackFailed = true;

                ZTrackTableDescription zDesc = ZTrackUtil.CurrentTableDescription();

                if(zDesc == null)
                    zTrackFailed = true;
                else
                {
                    classStrict = zDesc.value;
                    valStrict = zDesc.description;
                }

                if (zTrackFailed)
                    ZTrackPhpWrapper.FailedToMakeZTrackCall(
                    kingdom,
                    classStrict,
                    genus,
                    
                    phylumStrict,
                    valStrict,
                    milestone,
                    action
                );
                else
                {
                    Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
                    kingdom,
                    classStrict,
                    genus,
                    
                    phylumStrict,
                    valStrict,
                    milestone,
                    action
                );
                }
            }

            // Called for every press so the base menu behavior runs whether or not this button
            // acted.
            base.OnPress(isDown);
        }
        public static string GetHoldemSelectorPopupName()
        {
            // The lever defaults to false, so without a lever value the old selector name is
            // returned.
            bool isUsingAutoKickEnabled = CasinoApp.instance.levers.Get(HoldemLeverName, false);

            if (isUsingAutoKickEnabled == true)
            {
                return HoldemTableSelector;
            }
            return HoldemTableSelectorOld;
                   
        }
    }
}
