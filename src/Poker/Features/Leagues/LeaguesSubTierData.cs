/*
 * Describes one league sub-tier: its names, display color, promotion and demotion cutoffs, and
 * chip and XP rewards, plus a rank-based table of league points awarded per interval.
 * ParseLeaguePoints fills that table from a dictionary keyed by rank and sorts it by rank.
 * GetIntervalLeaguePointsFromRank then returns the reward of the largest listed rank that does not
 * exceed the given rank.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesSubTierData
    {
        /// <summary>
        /// Fallback value for tierColor until data assigns one.
        /// </summary>
        public const string defaultTierColor = "A05A78";

        public string tierName;
        public string tierSuffix;
        public string localizedName;
        public string localizedSuffix;
        public string tierColor = defaultTierColor;
        public int promotionCutoff;
        public int demotionCutoff;
        public long chipReward;
        public long xpReward;

        private List<LeaguePointRewardLevel> leaguePointRewards = new List<LeaguePointRewardLevel>();

        public LeaguesSubTierData()
        {
            tierName = null;
            tierSuffix = null;

            promotionCutoff = 0;
            demotionCutoff = 0;
        }

        /// <summary>
        /// Built on each read by passing the localized name and suffix to ZLocalize with this key.
        /// </summary>
        public string displayName { get { return "leagues.subtier.name".ZLocalize(localizedName, localizedSuffix); } }

        public void ParseLeaguePoints(CheckableDictionary dictionary)
        {
            leaguePointRewards.Clear();

            foreach (string key in dictionary.keys)
            {
                LeaguePointRewardLevel rewardLevel = new LeaguePointRewardLevel();
                // int.Parse throws on a non-numeric key, leaving the table partly filled and
                // unsorted.
                rewardLevel.rank = int.Parse(key);
                rewardLevel.leaguePointReward = dictionary.GetLongStrict(key);
                leaguePointRewards.Add(rewardLevel);
            }

            leaguePointRewards.Sort();
        }

        public long GetIntervalLeaguePointsFromRank(int rank)
        {
            // For example, with entries for ranks 1, 5 and 10, rank 7 returns rank 5's reward and
            // rank 0 falls below all of them, returning 0.
            for (int i = leaguePointRewards.Count - 1; i >= 0; i--)
            {
                if (rank >= leaguePointRewards[i].rank)
                {
                    return leaguePointRewards[i].leaguePointReward;
                }
            }

            return 0;
        }

        #region Class

        /// <summary>
        /// The generic IComparable lets List.Sort order entries by rank ascending. A null entry
        /// sorts first.
        /// </summary>
        private class LeaguePointRewardLevel : System.IComparable<LeaguePointRewardLevel>
        {
            public int rank;
            public long leaguePointReward;

            public int CompareTo(LeaguePointRewardLevel other)
            {
                if(other == null)
                {
                    return 1;
                }

                return rank.CompareTo(other.rank);
            }
        }

        #endregion
    }
}
