using Wellezo.UserAcquisition.Unity;

namespace Wellezo.Metrics.UserAcquisition
{
    /// <summary>
    /// Who and what the attribution tracking reports for.
    /// </summary>
    public class InitializationOptions
    {
        public InitializationOptions(string userId, string gameId, TrackerEnvironment environment, string appVersion)
        {
            UserId = userId;
            GameId = gameId;
            Environment = environment;
            AppVersion = appVersion;
            LogLevel = TrackerLogLevel.Error;
        }

        public string UserId { get; private set; }

        public string GameId { get; private set; }

        public TrackerEnvironment Environment { get; private set; }

        public string AppVersion { get; private set; }

        /// <summary>
        /// The lowest level the tracker logs.
        /// </summary>
        public TrackerLogLevel LogLevel { get; set; }
    }
}
