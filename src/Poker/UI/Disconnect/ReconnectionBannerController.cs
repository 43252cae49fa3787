/*
 * Drives a disconnect banner through three views that are never shown together: an initial prompt,
 * a countdown before the next automatic retry, and a "retrying" state. A button press or the end
 * of a countdown calls StartReconnect, which asks PokerRouter to reconnect. When the router raises
 * ReconnectAttempted, the banner switches to the waiting view and starts the next countdown.
 * Countdown lengths come from reconnectAttemptIntervals, one entry per attempt, staying on the
 * last entry once it is reached. The flags attemptingReconnect and countdownInProgress stop a
 * second attempt or a second countdown from starting while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Poker.UI.Disconnect
{
    public class ReconnectionBannerController : Behavior
    {
        //////////////////////////////////////////////////////////////////////
        ///Fields
        ///
        public const string Channel = "ReconnectionBannerController";
        private const string TryLaterLocKey = "reconnectPopup.tryLater";
        private const string RetryingSecondsLocKey = "reconnectPopup.secondsLeft";

        /// <summary>
        /// Seconds to wait before each automatic retry, indexed by currentReconnectAttemptIndex;
        /// the lever value, when present, replaces whatever was serialized.
        /// </summary>
        public List<float> reconnectAttemptIntervals;

        [RequireField]
        [SerializeField]
        private GameObject initialReconnectObj;
        [SerializeField]
        [RequireField]
        private GameObject waitToReconnectObj;
        [SerializeField]
        [RequireField]
        private GameObject retryingReconnectObj;
        [RequireField]
        [SerializeField]
        private UILabel countdownLabel;

        /// <summary>
        /// Set once any reconnect attempt has been reported back and never cleared; TrackDismissal
        /// uses it to pick the analytics class.
        /// </summary>
        private bool initialReconnectFailed = false;
        private bool attemptingReconnect = false;
        private bool countdownInProgress = false;
        /// <summary>
        /// Position in reconnectAttemptIntervals, clamped to the last entry by
        /// IncrementReconnectAttemptIndex, so with [5, 10, 30] the waits run 5, 10, 30, 30, and so
        /// on.
        /// </summary>
        private int currentReconnectAttemptIndex = 0;

        //////////////////////////////////////////////////////////////////////
        ///Methods
        ///

        private void Awake()
        {
            //Show the default message
            ShowInitialReconnect();

            //Setup defaults
            countdownLabel.text = TryLaterLocKey.ZLocalize();

            // Subscribed here and removed in OnDestroy, so the router's event stops holding and
            // calling this banner once it is destroyed.
            Singleton<PokerRouter>.instance.ReconnectAttempted += OnReconnectAttempted;

            //Setup the reconnect timer from the levers.
            List<object> leverIntervals = CasinoApp.instance.levers.Get<List<object>>("feature.UnifiedClient.reconnectWaitIntervals", null);
            if (leverIntervals != null)
            {
                // Each element goes through Convert.ChangeType, so integer or double lever entries
                // become floats; an element that cannot convert throws.
                reconnectAttemptIntervals = leverIntervals.ConvertAll<float>(
                    input => (float)Convert.ChangeType(input, typeof(float)));
            }
        }

        private void OnDestroy()
        {
            Singleton<PokerRouter>.instance.ReconnectAttempted -= OnReconnectAttempted;
        }

        /// <summary>
        /// Mapped In The Editor
        /// </summary>
        public void OnPressedReconnectButton()
        {
            StartReconnect();
            LogCounter(ZTrackConst.Class.waiting_to_connect, ZTrackConst.Genus.click);
        }

        /// <summary>
        /// Reports an auto_close, classed as confirm_k_disconnected once any attempt has come back
        /// and as connected before that.
        /// </summary>
        public void TrackDismissal()
        {
            ZTrackConst.Class trackClass = initialReconnectFailed ? ZTrackConst.Class.confirm_k_disconnected : ZTrackConst.Class.connected;
            LogCounter(trackClass, ZTrackConst.Genus.auto_close);
        }

        public void StartReconnect()
        {
            Singleton<Log>.instance.Channel(Channel, "StartReconnect called");

            // Any countdown is cancelled before the guard, so a manual press during a countdown
            // stops it even when an attempt is already in progress.
            StopAllCoroutines();
            countdownInProgress = false;

            // Allows only one attempt at a time; the flag is cleared only in OnReconnectAttempted.
            if (attemptingReconnect)
            {
                Singleton<Log>.instance.Channel(Channel, "Reconnect attempt in progress, ignoring");
                return;
            }
            attemptingReconnect = true;
            ShowTryingReconnect();
            Singleton<PokerRouter>.instance.StartNetworkReconnect();
            LogCounter(ZTrackConst.Class.trying_to_connect, ZTrackConst.Genus.view);
        }

        public void StartAutoReconnectTimer()
        {
            Singleton<Log>.instance.Channel(Channel, "StartAutoReconnectTimer called");

            // Because the index is never allowed past the last entry, the first condition holds
            // only for an empty list; otherwise the last interval keeps being reused.
            if (currentReconnectAttemptIndex >= reconnectAttemptIntervals.Count || countdownInProgress)
            {
                //We've exhausted our wait attempt list, stop trying.
                Singleton<Log>.instance.Channel(Channel, "Ignoring call to StartAutoReconnectTimer, countdown already in progress");
                return;
            }
            StartCoroutine(PerformCountdown(reconnectAttemptIntervals[currentReconnectAttemptIndex]));
        }

        /// <summary>
        /// Counts down whole seconds and updates the label once a second, ending early as soon as
        /// the network monitor reports online; either way it advances the interval index and starts
        /// a reconnect.
        /// </summary>
        private IEnumerator PerformCountdown(float secondsToWait)
        {
            NetReachabilityMonitor netMonitor = Bootstrap.instance.netReachabilityMonitor;
            countdownInProgress = true;

            // Fractions are dropped: 3.7 becomes 3, so the label shows 3, 2, 1 with a one-second
            // wait after each, and any value below 1 skips the loop and reconnects at once.
            int seconds = Mathf.FloorToInt(secondsToWait);
            int countdownMinutes = 0;
            int countdownSeconds = 0;
            while (seconds > 0)
            {
                countdownMinutes = seconds / 60;
                countdownSeconds = seconds % 60;
                // The minutes and seconds recombine to the same total, so the localized text
                // receives the remaining seconds as one number, e.g. 90 rather than 1 and 30.
                countdownLabel.text = RetryingSecondsLocKey.ZLocalize(countdownSeconds + countdownMinutes * 60); 
                --seconds;

                // Checked after the label update and before the wait, so a reachable network
                // leaves the loop without waiting out that second.
                if (netMonitor.IsOnline())
                {
                    Singleton<Log>.instance.Channel(Channel, "Detected network is reachable, trying to reconnect");
                    break; //No need to count down if we can connect
                }
                
                yield return new WaitForSeconds(1f);
            }

            // Advanced before reconnecting, so the countdown that OnReconnectAttempted starts next
            // uses the following interval.
            IncrementReconnectAttemptIndex();
            
            countdownInProgress = false;
            StartReconnect();
            LogCounter(ZTrackConst.Class.waiting_to_connect, ZTrackConst.Genus.view);
        }

        /// <summary>
        /// The banner treats every reported attempt as not connected: it releases both guards,
        /// shows the waiting view and schedules the next countdown.
        /// </summary>
        private void OnReconnectAttempted()
        {
            Singleton<Log>.instance.Channel(Channel, "OnReconnectAttempted called");
            countdownInProgress = false;
            attemptingReconnect = false;
            initialReconnectFailed = true;
            ShowWaitToReconnect();
            StartAutoReconnectTimer();
        }

        /// <summary>
        /// Every banner event shares the flow counter, the disconnect_banner kingdom, the current
        /// location as phylum and the app version as family; only class and genus vary.
        /// </summary>
        private void LogCounter(ZTrackConst.Class trackClass, ZTrackConst.Genus trackGenus)
        {
            new ZTrackReport()
                .Counter(ZTrackConst.Counter.flow)
                .Kingdom(ZTrackConst.Kingdom.disconnect_banner)
                .PhylumStrict(ZTrackUtil.CurrentLocation())
                .Class(trackClass)
                .Family(DeviceInfo.currentDevice.appVersion.ToString())
                .Genus(trackGenus)
                .Report();
        }

        /// <summary>
        /// Each Show method turns its own view on and the other two off, so exactly one of the
        /// three is visible after any call.
        /// </summary>
        private void ShowInitialReconnect()
        {
            Singleton<Log>.instance.Channel(Channel, "ShowInitialReconnect called");
            initialReconnectObj.SetActive(true);
            waitToReconnectObj.SetActive(false);
            retryingReconnectObj.SetActive(false);
        }

        private void ShowWaitToReconnect()
        {
            Singleton<Log>.instance.Channel(Channel, "ShowWaitToReconnect called");
            waitToReconnectObj.SetActive(true);
            initialReconnectObj.SetActive(false);
            retryingReconnectObj.SetActive(false);
        }

        private void ShowTryingReconnect()
        {
            Singleton<Log>.instance.Channel(Channel, "ShowTryingReconnect called");
            retryingReconnectObj.SetActive(true);
            initialReconnectObj.SetActive(false);
            waitToReconnectObj.SetActive(false);
        }

        private void IncrementReconnectAttemptIndex()
        {
            currentReconnectAttemptIndex++;
            // Holds the index on the last entry instead of running past the end of the list.
            if (reconnectAttemptIntervals.Count <= currentReconnectAttemptIndex)
            {
                currentReconnectAttemptIndex = reconnectAttemptIntervals.Count - 1;
            }
            Singleton<Log>.instance.Channel(Channel, "Reconnect attempt index={0} of max={1}, value={2}", currentReconnectAttemptIndex, reconnectAttemptIntervals.Count - 1, reconnectAttemptIntervals[currentReconnectAttemptIndex]);
        }
    }
}
