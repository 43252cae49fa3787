using System;
using System.Diagnostics;
using Wellezo.Core.ZLogger;

namespace Wellezo.Casino
{
    /// <summary>
    /// The game's log. Errors and warnings always go to the Unity console; channel lines are
    /// compiled only into files that #define CASINO_LOG and are written through the ZLogger
    /// appenders that ZLogger.Config.Current selects for the channel. Every line is also raised
    /// on the matching event, so that crash and log reporters can forward it.
    /// </summary>
    public class Log : Singleton<Log>
    {
        /// <summary>
        /// Channel names the events carry for errors, warnings and exceptions; reporters tell the
        /// kind of a line from them.
        /// </summary>
        public const string ErrorChannel = "ERROR";
        public const string WarningChannel = "WARNING";
        public const string ExceptionChannel = "EXCEPTION";
        public const string UnhandledExceptionChannel = "UnhandledException";

        public delegate void LogHandler(string channel, string message, string stackTrace);
        public delegate void ExceptionLogHandler(string channel, Exception exception, string message);

        public event LogHandler InfoLog;
        public event LogHandler ErrorLog;
        public event LogHandler WarningLog;
        public event ExceptionLogHandler ExceptionLog;
        public event ExceptionLogHandler UnhandledExceptionLog;

        public Log()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        /// <summary>
        /// A line of a named channel. The call is dropped at compile time in files that don't
        /// define CASINO_LOG.
        /// </summary>
        [Conditional("CASINO_LOG")]
        public void Channel(string channel, string format, params object[] args)
        {
            string message = Format(format, args);
            Wellezo.Core.ZLogger.Config.Write(LogLevel.Trace, channel, message);

            LogHandler handler = InfoLog;
            if (handler != null)
            {
                handler(channel, message, CurrentStackTrace());
            }
        }

        public void Error(string format, params object[] args)
        {
            string message = Format(format, args);
            UnityEngine.Debug.LogError(message);

            LogHandler handler = ErrorLog;
            if (handler != null)
            {
                handler(ErrorChannel, message, CurrentStackTrace());
            }
        }

        public void Warning(string format, params object[] args)
        {
            string message = Format(format, args);
            UnityEngine.Debug.LogWarning(message);

            LogHandler handler = WarningLog;
            if (handler != null)
            {
                handler(WarningChannel, message, CurrentStackTrace());
            }
        }

        /// <summary>
        /// A caught exception: the message (formatted like Error) and the exception go to the
        /// console, and ExceptionLog hands both to the reporters.
        /// </summary>
        public void LogException(Exception exception, string format, params object[] args)
        {
            string message = Format(format, args);
            UnityEngine.Debug.LogError(string.Format("{0}: Exception={1}", message, exception));

            ExceptionLogHandler handler = ExceptionLog;
            if (handler != null)
            {
                handler(ExceptionChannel, exception, message);
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception exception = args.ExceptionObject as Exception;
            if (exception == null)
            {
                exception = new Exception(Convert.ToString(args.ExceptionObject));
            }

            string message = "Unhandled exception";
            UnityEngine.Debug.LogError(string.Format("{0}: Exception={1}", message, exception));

            ExceptionLogHandler handler = UnhandledExceptionLog;
            if (handler != null)
            {
                handler(UnhandledExceptionChannel, exception, message);
            }
        }

        /// <summary>
        /// string.Format over the arguments; arguments that don't show in the text (channel and
        /// area names such as "Asset", "Network") are appended as tags. A message without
        /// arguments is taken as it is, so braces in logged data stay intact.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            if (format == null)
            {
                format = string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }

            string message;
            try
            {
                message = string.Format(format, args);
            }
            catch (FormatException)
            {
                message = format;
            }

            string lowerMessage = message.ToLowerInvariant();
            string tags = string.Empty;
            foreach (object arg in args)
            {
                string argString = arg == null ? "null" : arg.ToString();
                if (argString.Length == 0 || lowerMessage.Contains(argString.ToLowerInvariant()))
                {
                    continue;
                }
                tags += (tags.Length > 0 ? ", " : string.Empty) + argString;
            }

            return tags.Length > 0 ? string.Format("{0} Tags=[{1}]", message, tags) : message;
        }

        private static string CurrentStackTrace()
        {
            // Skips this helper and the Log method that called it.
            return new StackTrace(2, true).ToString();
        }
    }
}
