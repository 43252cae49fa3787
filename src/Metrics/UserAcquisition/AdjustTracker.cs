/*
 * Records every start, stop, event and purchase as a line of text and may also log it on the
 * UserAcquisition channel. Start and Stop change IsStarted by setting and clearing the options,
 * while Pause and Resume only flip IsPaused. No call is refused: entries are recorded whether the
 * tracker is started or paused, and the list only grows.
 */
using System.Collections.Generic;
using System.Globalization;
using Reporting;
using Wellezo.Casino;
using Wellezo.UserAcquisition.Unity;

namespace Wellezo.Metrics.UserAcquisition
{
    /// <summary>
    /// The attribution service's side of Tracker. That service is not part of this build: the
    /// tracker keeps the session state and the events it was given (Events, oldest first) and logs
    /// them, and sends nothing anywhere.
    /// </summary>
    public class AdjustTracker
    {
        public const string Channel = "UserAcquisition";

        private readonly Dictionary<string, string> platformParameters;
        private readonly List<string> events = new List<string>();
        private InitializationOptions options;

        public AdjustTracker(Dictionary<string, string> platformParameters)
        {
            // A null dictionary is replaced by an empty one, so Start can always report its count.
            this.platformParameters = platformParameters ?? new Dictionary<string, string>();
        }

        public bool IsStarted
        {
            get { return options != null; }
        }

        public bool IsPaused { get; private set; }

        public IList<string> Events
        {
            // A read-only view over the live list. It shows entries added later, but callers
            // cannot edit it.
            get { return events.AsReadOnly(); }
        }

        public void Start(InitializationOptions initializationOptions)
        {
            options = initializationOptions;
            IsPaused = false;
            // The options are stored before recording, so the start entry is already filtered by
            // the new LogLevel.
            Record(TrackerLogLevel.Info, string.Format("start user={0} game={1} environment={2} version={3} parameters={4}",
                options.UserId, options.GameId, options.Environment, options.AppVersion, platformParameters.Count));
        }

        public void Stop()
        {
            // The stop entry is recorded while the options are still set, so the old LogLevel
            // filters it. After Stop, every entry is logged.
            Record(TrackerLogLevel.Info, "stop");
            options = null;
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void TrackEvent(string eventName)
        {
            Record(TrackerLogLevel.Info, "event " + eventName);
        }

        public void TrackPurchase(string currencyCode, double amount, TransactionInfo transaction)
        {
            // The invariant culture keeps the decimal point the same on every device, so 4.99 is
            // never written as 4,99.
            Record(TrackerLogLevel.Info, string.Format(CultureInfo.InvariantCulture, "purchase {0} {1} transaction={2}",
                amount, currencyCode, transaction == null ? null : transaction.TransactionIdentifier));
        }

        private void Record(TrackerLogLevel level, string entry)
        {
            events.Add(entry);
            // Without options every entry is logged; with options, only entries at or above
            // LogLevel are logged. Every entry is added to the list either way.
            if (options == null || level >= options.LogLevel)
            {
                Singleton<Log>.instance.Channel(Channel, "AdjustTracker: {0}", entry);
            }
        }
    }
}
