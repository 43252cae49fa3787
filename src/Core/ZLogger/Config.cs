using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Wellezo.Core.ZLogger
{
    /// <summary>
    /// Which channels are written, at which level, to which appenders. Appenders are registered
    /// once by name; Current holds the active set of LogConfigs. With no Current configuration
    /// nothing is written.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// One rule: when enabled, lines at level or above from channels whose whole name matches
        /// channelPattern (a regular expression) go to the named appenders, except channels listed
        /// in excludedChannels.
        /// </summary>
        public class LogConfig
        {
            public readonly bool enabled;
            public readonly LogLevel level;
            public readonly string channelPattern;
            public readonly HashSet<string> appenders;
            public readonly HashSet<string> excludedChannels;
            private readonly Regex channelRegex;

            public LogConfig(bool enabled, LogLevel level, string channelPattern, HashSet<string> appenders, HashSet<string> excludedChannels)
            {
                this.enabled = enabled;
                this.level = level;
                this.channelPattern = channelPattern ?? string.Empty;
                this.appenders = appenders ?? new HashSet<string>();
                this.excludedChannels = excludedChannels ?? new HashSet<string>();
                this.channelRegex = new Regex("^(?:" + this.channelPattern + ")$");
            }

            public bool Accepts(LogLevel lineLevel, string channel)
            {
                return enabled
                    && lineLevel >= level
                    && !excludedChannels.Contains(channel)
                    && channelRegex.IsMatch(channel ?? string.Empty);
            }
        }

        private static readonly Dictionary<string, LogAppender> registeredAppenders = new Dictionary<string, LogAppender>();

        public static Config Current { get; set; }

        private readonly LogConfig[] logConfigs;

        public Config(LogConfig[] logConfigs)
        {
            this.logConfigs = logConfigs ?? new LogConfig[0];
        }

        /// <summary>
        /// A second registration under the same name replaces the first.
        /// </summary>
        public static void RegisterAppender(string name, LogAppender appender)
        {
            registeredAppenders[name] = appender;
        }

        /// <summary>
        /// Writes the line once to every registered appender that a matching LogConfig names.
        /// </summary>
        public static void Write(LogLevel level, string channel, string message)
        {
            Config config = Current;
            if (config == null)
            {
                return;
            }

            HashSet<string> written = null;
            foreach (LogConfig logConfig in config.logConfigs)
            {
                if (logConfig == null || !logConfig.Accepts(level, channel))
                {
                    continue;
                }
                foreach (string appenderName in logConfig.appenders)
                {
                    LogAppender appender;
                    if (!registeredAppenders.TryGetValue(appenderName, out appender) || appender == null)
                    {
                        continue;
                    }
                    if (written == null)
                    {
                        written = new HashSet<string>();
                    }
                    if (written.Add(appenderName))
                    {
                        appender.Append(level, channel, message);
                    }
                }
            }
        }
    }
}
