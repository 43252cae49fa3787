#define CASINO_LOG

using System.Diagnostics;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Writes Log lines for one class in the key="value" form the code uses elsewhere:
    /// class="X" method="Y" msg="Z", followed by optional details (a format over the arguments).
    /// </summary>
    public class ClassLogger
    {
        private readonly string className;

        public ClassLogger(string className)
        {
            this.className = className;
        }

        public void Error(string method, string message, string detailsFormat = null, params object[] args)
        {
            Singleton<Log>.instance.Error(Compose(method, message, detailsFormat, args));
        }

        public void Warning(string method, string message, string detailsFormat = null, params object[] args)
        {
            Singleton<Log>.instance.Warning(Compose(method, message, detailsFormat, args));
        }

        /// <summary>
        /// Like Log.Channel, dropped at compile time in files that don't define CASINO_LOG.
        /// </summary>
        [Conditional("CASINO_LOG")]
        public void Channel(string channel, string method, string message, string detailsFormat = null, params object[] args)
        {
            Singleton<Log>.instance.Channel(channel, Compose(method, message, detailsFormat, args));
        }

        private string Compose(string method, string message, string detailsFormat, object[] args)
        {
            string line = string.Format("class=\"{0}\" method=\"{1}\" msg=\"{2}\"", className, method, message);
            if (!string.IsNullOrEmpty(detailsFormat))
            {
                line += " " + Log.Format(detailsFormat, args);
            }
            return line;
        }
    }
}
