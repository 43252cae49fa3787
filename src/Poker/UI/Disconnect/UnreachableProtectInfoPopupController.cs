/*
 * Shows an info popup and logs its view, failure and dismissal to ZTrack. ShowPopup creates the
 * popup from a prefab and logs view or fail. Awake hooks the popup's dismissal and subscribes to
 * the table's game events, and OnDestroy undoes both. The popup closes when a turn-change event
 * marks the user's own seat or when CloseButtonPressed is called. The flag set by the button
 * decides whether the dismissal is logged as click or autoclose.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Disconnect
{
    public class UnreachableProtectInfoPopupController : Behavior
    {
        private const string UnreachableProtectInfoPopupPrefabName = "UnreachableProtectInfoPopup";

        /// <summary>
        /// Fixed counter, kingdom and class values; the location and genus change per call.
        /// </summary>
        private const string ZTrackPopupStateCountStatCounter = "flow";
        private const string ZTrackPopupStateCountStatKingdom = "popup_dialog";
        private const string ZTrackPopupStateCountStatClass = "dp_details";

        [SerializeField]
        private Popup popup;

        /// <summary>
        /// Set only by CloseButtonPressed, so any other dismissal, including the turn-change one,
        /// logs autoclose.
        /// </summary>
        private bool isDismissedFromCloseButton = false;
        
        public static void ShowPopup()
        {
            // The callback receives the created object or null, and a null result logs fail
            // instead of view.
            Singleton<PopupFactory>.instance.CreatePopup(UnreachableProtectInfoPopupPrefabName, (GameObject popup) =>
            {
                if (popup != null)
                {
                    LogCounter("view");
                }
                else
                {
                    LogCounter("fail");
                }
            }, false);
        }
        
        private static void LogCounter(string trackGenus)
        {
            // Without a known location, the same fields go to the failure hook instead of being
            // appended as a counter.
            string currentLoc = ZTrackUtil.CurrentLocation();
            
            if (currentLoc != null)
            {
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTrackPopupStateCountStatCounter,
                    null, ZTrackPopupStateCountStatKingdom, currentLoc,
                    ZTrackPopupStateCountStatClass, DeviceInfo.currentDevice.appVersion.ToString(),
                    trackGenus, null, null);
            }
            else
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(
                    ZTrackPopupStateCountStatCounter, null, ZTrackPopupStateCountStatKingdom, currentLoc,
                    ZTrackPopupStateCountStatClass, DeviceInfo.currentDevice.appVersion.ToString(),
                    trackGenus, null, null);
            }
        }

        private void Awake()
        {
            AssertTrue(popup != null, "UnreachableProtectInfoPopupController={0} is missing required 'popup' inspector field", gameObject.name);

            // Hooked before the table checks, so dismissal is still logged when subscription fails
            // and Awake returns early.
            popup.dismissed += OnDismissed;

            // Both the feature and its state machine must exist to subscribe; if either is
            // missing, only an error is logged.
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            if (pokerTableFeature == null)
            {
                Log.instance.Error("PokerTableFeature is null, cannot subscribe to game events");
                return;
            }
            if (pokerTableFeature.tableStateMachine == null)
            {
                Log.instance.Error("PokerTableFeature's tableStateMachine is null, cannot subscribe to game events");
                return;
            }
            pokerTableFeature.tableStateMachine.SubscribeToGameEvents(OnGameEvent);
        }

        private void OnDestroy()
        {
            // Looks the feature up again and unsubscribes only if it and its state machine still
            // exist; the dismissal hook is removed either way.
            PokerTableFeature pokerTableFeature = Wellezo.Casino.CasinoApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            if (pokerTableFeature != null && pokerTableFeature.tableStateMachine != null)
            {
                pokerTableFeature.tableStateMachine.UnsubscribeFromGameEvents(OnGameEvent);
            }
            popup.dismissed -= OnDismissed;
        }

        public void CloseButtonPressed()
        {
            // The flag is set before dismissing so the dismissal handler sees it and logs click.
            isDismissedFromCloseButton = true;
            popup.Dismiss();
        }
        
        private void OnGameEvent(string command, CheckableDictionary data)
        {
            // Only turn changes matter; every other command is ignored.
            if (command != "PokerOnTurnChanged")
            {
                return;
            }
            
            PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            AssertTrue(tableFeature != null, "OnGameEvent, tableFeature is null", "UnreachableProtectInfoPopupController");
            AssertTrue(data != null, "OnGameEvent, data is null", "UnreachableProtectInfoPopupController");
            
            // MarkTurnSeat defaults to -1 when absent, and the popup closes only when it equals
            // the user's seat.
            int markTurnSeat = data.GetInt("MarkTurnSeat", -1);
            if (markTurnSeat == tableFeature.table.userSeat)
            {
                //stop waiting
                popup.Dismiss();
            }
        }
        
        private void OnDismissed(Popup sender, PopupDismissedEventArgs e)
        {
            if (isDismissedFromCloseButton)
            {
                LogCounter("click");
            }
            else
            {
                LogCounter("autoclose");
            }
        }
    }
}
