namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Short static entry points to the game's services, as API.Log.Error(...).
    /// </summary>
    public static class API
    {
        /// <summary>
        /// The game's Log (Singleton&lt;Wellezo.Casino.Log&gt;), called statically.
        /// </summary>
        public static class Log
        {
            public static void Error(string format, params object[] args)
            {
                Singleton<Wellezo.Casino.Log>.instance.Error(format, args);
            }

            public static void Warning(string format, params object[] args)
            {
                Singleton<Wellezo.Casino.Log>.instance.Warning(format, args);
            }
        }
    }
}
