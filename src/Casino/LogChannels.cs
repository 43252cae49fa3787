namespace Wellezo.Casino
{
    /// <summary>
    /// Log channel (tag) names shared by the classes of an area.
    /// </summary>
    public static class LogChannels
    {
        public const string Slots = "Slots";
    }
}
