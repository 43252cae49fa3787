using Reporting;
using Wellezo.Casino;

namespace Wellezo.Metrics.UserAcquisition
{
    /// <summary>
    /// Attribution tracking of the app: Initialize starts it with a tracker, then the app's
    /// events go to that tracker until TearDown. Events while it is not started are dropped with a
    /// warning.
    /// </summary>
    public static class Tracker
    {
        public const string FTUECompletedEvent = "ftue_completed";

        private static AdjustTracker tracker;

        /// <summary>
        /// False (and nothing started) without options, a user id or a tracker, or when already
        /// started.
        /// </summary>
        public static bool Initialize(InitializationOptions options, AdjustTracker adjustTracker)
        {
            if (options == null || string.IsNullOrEmpty(options.UserId) || adjustTracker == null)
            {
                Singleton<Log>.instance.Error("Tracker.Initialize needs options with a user id and a tracker");
                return false;
            }
            if (tracker != null)
            {
                Singleton<Log>.instance.Warning("Tracker.Initialize called while started, call TearDown first");
                return false;
            }
            tracker = adjustTracker;
            tracker.Start(options);
            return true;
        }

        public static void TearDown()
        {
            if (tracker == null)
            {
                return;
            }
            tracker.Stop();
            tracker = null;
        }

        public static void OnApplicationPaused()
        {
            if (tracker != null)
            {
                tracker.Pause();
            }
        }

        public static void OnApplicationResumed()
        {
            if (tracker != null)
            {
                tracker.Resume();
            }
        }

        public static void OnFTUECompleted()
        {
            TrackCustomEvent(FTUECompletedEvent);
        }

        public static void TrackCustomEvent(string eventName)
        {
            if (tracker == null)
            {
                Singleton<Log>.instance.Warning("Tracker.TrackCustomEvent event={0} while not started", eventName);
                return;
            }
            tracker.TrackEvent(eventName);
        }

        public static void TrackPurchase(string currencyCode, double amount, TransactionInfo transaction)
        {
            if (tracker == null)
            {
                Singleton<Log>.instance.Warning("Tracker.TrackPurchase while not started");
                return;
            }
            tracker.TrackPurchase(currencyCode, amount, transaction);
        }
    }
}
