namespace Wellezo.Core.ZLogger
{
    /// <summary>
    /// Output of the logger: writes each line it is given to the Unity console, prefixed with its
    /// channel. Registered by name with Config.RegisterAppender and chosen by the LogConfigs.
    /// </summary>
    public class LogAppender
    {
        public virtual void Append(LogLevel level, string channel, string message)
        {
            string line = string.Format("[{0}] {1}", channel, message);
            switch (level)
            {
            case LogLevel.Error:
                UnityEngine.Debug.LogError(line);
                break;
            case LogLevel.Warning:
                UnityEngine.Debug.LogWarning(line);
                break;
            default:
                UnityEngine.Debug.Log(line);
                break;
            }
        }
    }
}
