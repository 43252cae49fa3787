namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Tells which reconnect situation applies: during a hand, after it, or watching it.
    /// </summary>
    public enum UnreachableProtectReconnectCase
    {
        /// <summary>
        /// Hand is in progress, and the player was reconnecting while they were playing
        /// </summary>
        HandInProgress,
        /// <summary>
        /// If they we're getting disconnected while the hand is complete
        /// </summary>
        HandComplete,
        /// <summary>
        /// Player is a spectator to a previously completed hand
        /// </summary>
        HandCompleteSpectating
    }
}
