using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
    /// <summary>
    /// Updates some piece of a player chiclet with stats
    /// about that player
    /// </summary>
    public abstract class BaseChicletStats : Behavior
    {
        /// <summary>
        /// Displays the stat based on the player object
        /// </summary>
        /// <param name="seatNumber"></param>
        public void DisplayStats(int seatNumber)
        {
            PokerApp pokerApp = PokerApp.instance;
            PokerTableFeature playerTable = pokerApp.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if (playerTable == null)
            {
                Log.instance.Error("BaseChicletStats: Tried to display, but there is no table feature");
                return;
            }

            // An empty seat leaves the current display unchanged, because UpdateStats is not
            // called.
            PlayerData player = playerTable.GetPlayerDataAtSeat(seatNumber);
            if (player != null)
            {
                UpdateStats(player);
            }
        }

        /// <summary>
        /// This is where we will extend and write a way to choose
        /// the correct stats from the player object
        /// </summary>
        /// <param name="player">The player we are getting stats from</param>
        protected abstract void UpdateStats(PlayerData player);
    }
}
