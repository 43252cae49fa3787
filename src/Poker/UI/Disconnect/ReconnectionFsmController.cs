/*
 * Passes reconnection progress to a PlayMaker FSM as named events and holds the latest countdown
 * so it can be formatted. Each Handle method fires one configured event.
 * HandleReconnectCountdownUpdate stores minutes and seconds before firing, so a LocalizeCountdown
 * call made afterwards sees the new values. Awake checks the FSM reference and three of the
 * configured strings, then zeroes the countdown.
 */
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.Disconnect
{
    public class ReconnectionFsmController : Behavior
    {
        /// <summary>
        /// Receives every event fired here and must be assigned in the editor.
        /// </summary>
        public PlayMakerFSM reconnectionEventsFsm;
        public string reconnectAttemptFailedEvent = "ReconnectAttempted";
        public string reconnectStartedEvent = "ReconnectStarted";
        public string updateCountdownEvent = "UpdateCountdown";
        public string retryingSecondsLocKey = "reconnectPopup.secondsLeft";

        public int countdownMinutes
        {
            get;
            private set;
        }

        public int countdownSeconds
        {
            get;
            private set;
        }

        private void Awake()
        {
            AssertTrue(reconnectionEventsFsm != null, "ReconnectionFsmController, reconnectionEventsFsm must be set through editor");
            AssertTrue(!string.IsNullOrEmpty(reconnectStartedEvent), "ReconnectionFsmController, reconnectStartedEvent must be set through editor");
            AssertTrue(!string.IsNullOrEmpty(reconnectAttemptFailedEvent), "ReconnectionFsmController, reconnectAttemptFailedEvent must be set through editor");
            AssertTrue(!string.IsNullOrEmpty(retryingSecondsLocKey), "ReconnectionFsmController, retryingSecondsLocKey must be set through editor");

            countdownMinutes = 0;
            countdownSeconds = 0;
        }

        public void HandleReconnectStart()
        {
            reconnectionEventsFsm.Fsm.Event(reconnectStartedEvent);
        }

        public void HandleReconnectAttemptFailed()
        {
            reconnectionEventsFsm.Fsm.Event(reconnectAttemptFailedEvent);
        }

        /// <summary>
        /// Stores the values before firing, so an FSM that reacts to the event by calling
        /// LocalizeCountdown reads the new time.
        /// </summary>
        public void HandleReconnectCountdownUpdate(int minutes, int seconds)
        {
            countdownMinutes = minutes;
            countdownSeconds = seconds;
            reconnectionEventsFsm.Fsm.Event(updateCountdownEvent);
        }

        /// <summary>
        /// Returns the localized countdown text for the reconnect button.
        /// </summary>
        public string LocalizeCountdown()
        {
            return LocalizeCountdownUsingTime(countdownMinutes, countdownSeconds);
        }

        /// <summary>
        /// Returns the localized countdown text for the given time.
        /// </summary>
        public string LocalizeCountdownUsingTime(int minutes, int seconds)
        {
            // Converts the time to total seconds for the localization key: 2 minutes 5 seconds
            // passes 125.
            return ExtensionMethods.ZLocalize(retryingSecondsLocKey, seconds + minutes * 60);
        }
    }
}
