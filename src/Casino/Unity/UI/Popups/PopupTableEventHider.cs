/*
 * Hides or restores a popup in response to poker table events. Start requests the
 * PokerTableFeature and, once it loads, subscribes to every event of its table state machine.
 * OnDestroy cancels that request and unsubscribes. OnGameEvent maps event names to HidePopup or
 * UnhidePopup, which ask the hideEventRequestHandler delegate to act and record in isPopupHiding
 * whether the popup may come back.
 */
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Table;
using Cancelable = Wellezo.Casino.Utility.EmptyCancelable;

namespace Wellezo.Casino.Unity.UI.Popups
{
    public class PopupTableEventHider : Behavior, IEventListener
    {
        /*=========================================================================================
        *SUMMARY:
        *Delegates and delegate handler
        *=========================================================================================*/
        public delegate bool HideEventRequestHandler(bool shouldHide);
        /// <summary>
        /// Called with true to hide and false to show. Returning false refuses the change, and
        /// isPopupHiding then stays as it was, except that HidePopup(false) has already cleared it.
        /// </summary>
        public HideEventRequestHandler hideEventRequestHandler;

        private bool isPopupHiding;
        private ICancelable pokerTableFeatureRequest = Cancelable.Instance;
        private static readonly ClassLogger classLogger = new ClassLogger(typeof(PopupTableEventHider).FullName);

        private void Start()
        {
            pokerTableFeatureRequest = CasinoApp.instance.features.Request<PokerTableFeature>(this.OnPokerTableFeatureLoaded);
        }

        private void OnDestroy()
        {
            pokerTableFeatureRequest.Cancel();

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableFeature != null && tableFeature.tableStateMachine != null)
            {
                tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }

        private void OnPokerTableFeatureLoaded(PokerTableFeature tableFeature)
        {
            if (tableFeature == null ||
                tableFeature.tableStateMachine == null)
            {
                classLogger.Error("PokerTableFeatureLoaded", "Invalid table feature instance");
                return;
            }

            tableFeature.tableStateMachine.SubscribeToAllEvents(this);
        }

        public void OnGameEvent(string name, CheckableDictionary data)
        {
            if (string.IsNullOrEmpty(name))
                return;

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            // A missing feature is only logged: the switch still runs, and the unhide cases then
            // skip the seat check and call UnhidePopup.
            if (tableFeature == null)
            {
                classLogger.Warning("OnGameEvent", "Invalid table feature instance");
            }

            switch (name)
            {
                case "PokerOnWinners":
                case "PokerOnDefaultWinner":
                case "PokerOnUserSatOut":
                    this.HidePopup(false);
                    break;

                case "PokerOnManualUserTurn":
                    this.HidePopup(true);
                    break;

                case "PokerOnNewHand":
                case "PokerOnUserStand":
                case "PokerOnMakePot":
                case "PokerOnUserFold":
                case "PokerOnTurnChanged":
                    // While the user's seat holds the action the popup stays hidden. For example,
                    // PokerOnManualUserTurn hides it with return allowed, and a later
                    // PokerOnTurnChanged with the action elsewhere restores it.
                    if (tableFeature != null && tableFeature.table.isUserSeatWithAction)
                        break;

                    this.UnhidePopup();
                    break;
            }
        }

        public void HidePopup(bool canPopupReturn)
        {
            // Clearing the flag first makes a permanent hide stick even when the handler refuses,
            // so no later event can bring the popup back.
            if (!canPopupReturn)
                this.isPopupHiding = false;

            if (this.hideEventRequestHandler != null)
            {
                if (!this.hideEventRequestHandler(true))
                    return;
            }

            this.isPopupHiding = canPopupReturn;
        }

        private void UnhidePopup()
        {
            // Only a popup hidden with canPopupReturn true is restored.
            if (!this.isPopupHiding)
                return;

            if (this.hideEventRequestHandler != null)
            {
                if (!this.hideEventRequestHandler(false))
                    return;
            }

            this.isPopupHiding = false;
        }
    }
}
