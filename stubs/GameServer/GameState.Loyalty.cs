// Stands in for the game's storage of a player's weekly leagues (v1): the tier and this week's
// score, a finished season whose results the player is still to see and the season sweepstakes
// entered; the loyalty tier the player was last told of; the loyalty points, the level and the
// finished season new accounts start with.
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
        public int leaguesFinishedSeason = GameState.instance.newPlayersLeaguesSeasonPoints > 0 ? (int)(System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() / (7 * 24 * 3600) / Web.AjaxService.LeaguesWeeksPerSeason) - 1 : -1;
        public long leaguesFinishedSeasonPoints = GameState.instance.newPlayersLeaguesSeasonPoints;

        /// <summary>
        /// The end-of-season sweepstakes the player entered: the e-mail given, by season.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<int, string> leaguesSweepstakesEmails = new System.Collections.Generic.Dictionary<int, string>();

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

        /// <summary>
        /// STANDIN_LEAGUES_SEASON_POINTS: new accounts finished the last leagues season with these
        /// league points, its results and sweepstakes still to see (default 0: no season finished).
        /// </summary>
        public long newPlayersLeaguesSeasonPoints = long.Parse(Setting("STANDIN_LEAGUES_SEASON_POINTS") ?? "0");
    }
}
