using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CompetitionEvents.DataSources
{
    /// <summary>
    /// An event's leaderboard as read from the server: the first three entries (shown apart at the
    /// top), the rest, how many real players the board holds (padding rows excluded) and the
    /// player's own rank.
    /// </summary>
    public class CompetitionEventsLeaderboardDataSource
    {
        public CompetitionEventsLeaderboardDataSource(int leaderboardDataCount, int myRank,
            List<CheckableDictionary> topLeaders, List<CheckableDictionary> leaders)
        {
            this.leaderboardDataCount = leaderboardDataCount;
            this.myRank = myRank;
            this.topLeaders = topLeaders ?? new List<CheckableDictionary>();
            this.leaders = leaders ?? new List<CheckableDictionary>();
        }

        public int leaderboardDataCount { get; private set; }

        /// <summary>
        /// 1-based; CompetitionEventsLeaderboardFeature.RankForUserNotInLeaderboard when the player
        /// is not on the board.
        /// </summary>
        public int myRank { get; private set; }

        public List<CheckableDictionary> topLeaders { get; private set; }

        public List<CheckableDictionary> leaders { get; private set; }
    }
}
