// Stands in for the Unity engine's Debug: messages go to the console (Log to stdout, warnings,
// errors and exceptions to stderr) and to Application.logMessageReceivedThreaded.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message, null);
        }

        /// <summary>
        /// Like the other overloads that take a context, this one drops it, while Unity keeps the
        /// context to tie the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message, null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (stackTrace == null)
                stackTrace = type == LogType.Log ? string.Empty : Environment.StackTrace;
            if (type == LogType.Log)
                Console.Out.WriteLine(text);
            else
                Console.Error.WriteLine(type + ": " + (type == LogType.Exception ? stackTrace : text));
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
