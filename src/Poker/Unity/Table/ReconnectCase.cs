namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Represents the reconnect case.
    /// </summary>
    public enum ReconnectCase
    {
        /// <summary>
        /// Reconnecting to the same table which we were previously seated at.
        /// </summary>
        SameTableStillSeated = 0,

        /// <summary>
        /// Reconnecting to the same table which we were previously standing up at.
        /// </summary>
        SameTableStillStanding = 1,

        /// <summary>
        /// Reconnecting to the same table which we previously stood up at.
        /// </summary>
        SameTableStoodUp = 2,

        /// <summary>
        /// Reconnecting to a new table which was not from the previous connection attempt.
        /// </summary>
        NewTable = 3,

        /// <summary>
        ///Reconnecting to an MTT table.
        /// </summary>
        MttTable = 4,

        /// <summary>
        /// Nothing about the reconnect to tell the player.
        /// </summary>
        None = -1,
    }
}
