namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// A duration given as a count of a scale. Minute, Hour and Day are spans of time; Lifetime,
    /// Session and ScreenLoad are periods that end with an event (never, the session, the screen),
    /// not after a number of seconds.
    /// </summary>
    public class ScaledTime
    {
        public enum Scale
        {
            Lifetime,
            Session,
            ScreenLoad,
            Minute,
            Hour,
            Day
        }

        public Scale scale { get; private set; }
        public long time { get; private set; }

        public ScaledTime(Scale scale, long time)
        {
            this.scale = scale;
            this.time = time;
        }

        /// <summary>
        /// The span in seconds: 2 Minute gives 120. The event-bound scales never run out by time
        /// and give long.MaxValue.
        /// </summary>
        public long ToSeconds()
        {
            switch (scale)
            {
            case Scale.Minute:
                return time * 60L;
            case Scale.Hour:
                return time * 3600L;
            case Scale.Day:
                return time * 86400L;
            default:
                return long.MaxValue;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", time, scale);
        }
    }
}
