using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI
{
    /// <summary>
    /// Moves the player from the current table to another one like it, and answers whether the
    /// player can afford the current table.
    /// </summary>
    public static class PokerTableUtility
    {
        public const string FindShootoutDestination = "FindShootoutTournament";
        public const string FindSitNGoDestination = "FindSitNGoTournament";

        /// <summary>
        /// Looks for another table with the current table's seats, stakes and speed; with no table
        /// (or no config) the server picks one, as Play Now does.
        /// </summary>
        public static void JoinRoom()
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session == null)
            {
                Singleton<Log>.instance.Error("PokerTableUtility.JoinRoom: no active poker session");
                return;
            }

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null || tableFeature.table.config == null)
            {
                session.JoinRoom();
                return;
            }

            TableConfiguration config = tableFeature.table.config;
            session.JoinRoom(config.numberOfSeats, config.smallBlind, config.bigBlind, config.GetZTrackTableSpeed(), tableFeature.table.subGameConfig);
        }

        public static void JoinShootoutTournament()
        {
            Singleton<PokerRouter>.instance.RequestDestination(FindShootoutDestination);
        }

        public static void JoinSitNGoTournament()
        {
            Singleton<PokerRouter>.instance.RequestDestination(FindSitNGoDestination);
        }

        /// <summary>
        /// Whether the player's chips cover the current table's minimum buy-in. False without a
        /// table or a poker user.
        /// </summary>
        public static bool IsPlayerChipstackSufficientForBuyIn()
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            PokerUserData userData = PokerApp.instance.GetUserData();
            if (tableFeature == null || tableFeature.table == null || tableFeature.table.config == null || userData == null)
            {
                return false;
            }
            return userData.totalChips >= tableFeature.table.config.minimumBuyIn;
        }
    }
}
