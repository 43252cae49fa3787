namespace Wellezo.Core.ZLogger
{
    /// <summary>
    /// Severity of a log line, lowest first. A LogConfig passes lines at its level and above.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error
    }
}
