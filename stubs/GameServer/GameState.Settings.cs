// Stands in for what the game's servers keep of the settings area: a player's push token, and
// whether the levers offer the older feedback popup.
namespace GameServer
{
    public partial class Player
    {
        /// <summary>The push token the player's device registered (SET_DEVICE_TOKEN), or null.</summary>
        public string deviceToken;
    }

    public partial class GameState
    {
        /// <summary>
        /// The levers offer the older feedback popup (a slider and categories, LegacyFeedbackPopup)
        /// instead of the rating one; environment variable POKER_LEGACY_FEEDBACK=1.
        /// </summary>
        public bool legacyFeedback = System.Environment.GetEnvironmentVariable("POKER_LEGACY_FEEDBACK") == "1";
    }
}
