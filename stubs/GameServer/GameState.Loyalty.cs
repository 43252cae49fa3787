// Stands in for the game's storage of a player's weekly leagues (v1): the tier and this week's
// score, and a finished season whose results the player is still to see; the loyalty tier the
// player was last told of; the loyalty points and the level new accounts start with.
namespace GameServer
{
    public partial class Player
    {
        /// <summary>
        /// The league tier (0 the lowest) and this week's score in it.
        /// </summary>
        public int leaguesTier;
        public long leaguesScore;

        /// <summary>
        /// The season the player last finished (-1 none) and the league points earned in it.
        /// </summary>
        public int leaguesFinishedSeason = -1;
        public long leaguesFinishedSeasonPoints;

        /// <summary>
        /// The loyalty tier (0 the lowest) of the player's last tier-up popup.
        /// </summary>
        public int loyaltyTierShown;
    }

    public partial class GameState
    {
        /// <summary>
        /// STANDIN_LOYALTY_POINTS: the loyalty points new accounts start with (default 0).
        /// </summary>
        public long newPlayersLoyaltyPoints = long.Parse(Setting("STANDIN_LOYALTY_POINTS") ?? "0");

        /// <summary>
        /// STANDIN_LEVEL: the level new accounts start at (default 1); from
        /// AjaxService.LeaguesMinimumLevel they are in the weekly leagues.
        /// </summary>
        public int newPlayersLevel = int.Parse(Setting("STANDIN_LEVEL") ?? "1");
    }
}
