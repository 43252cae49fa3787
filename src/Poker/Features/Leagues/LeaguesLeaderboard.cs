/*
 * Keeps an ordered list of league players, remembers which entry is the signed-in user and where
 * it sits, and moves the user up the list after their score rises. Players must be added in
 * display order, because userIndex is the user's append position. UpdateUserRank then moves the
 * user upward past lower-scoring neighbours, adjusts rankings, and returns how many ranks were
 * gained.
 */
using System.Collections.Generic;
using Wellezo.Casino;

namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesLeaderboard
    {
        private List<LeaguesPlayer> leaguesPlayers = new List<LeaguesPlayer>();

        public LeaguesLeaderboard() { }

        public uint size
        {
            get { return (uint)leaguesPlayers.Count; }
        }

        public LeaguesPlayer user { get; private set; }
        public int userIndex { get; private set; }

        /// <summary>
        /// Returns the live list rather than a copy, so callers that reorder it also change the
        /// positions that userIndex refers to.
        /// </summary>
        public List<LeaguesPlayer> asList()
        {
            return leaguesPlayers;
        }

        public LeaguesPlayer GetPlayerAtIndex(uint index)
        {
            // The ulong cast compares the count with the unsigned index without truncating it. An
            // out-of-range index logs an error and yields null.
            if ((ulong)leaguesPlayers.Count <= index)
            {
                Singleton<Log>.instance.Error("Trying to get player index={0} out of bounds 0:{1}", index, leaguesPlayers.Count, "Feature", "Leagues", "Leaderboard");
                return null;
            }

            return leaguesPlayers[(int)index];
        }

        public void AddPlayer(LeaguesPlayer leaguesPlayer)
        {
            leaguesPlayers.Add(leaguesPlayer);

            // If more than one added player is flagged as the user, the last one added wins.
            if (leaguesPlayer.isUser)
            {
                user = leaguesPlayer;
                userIndex = leaguesPlayers.Count - 1;
            }
        }

        /// <summary>
        /// Needs a user to have been added first, since user is read straight away. Example: the
        /// user at index 3 has rank 4 and 120 points, index 2 has rank 3 and 100 points, and index
        /// 1 has rank 2 and 120 points. The first pass swaps the user to index 2 with rank 3. The
        /// second pass meets the equal score, takes rank 2 and stops, so the method returns 2.
        /// </summary>
        public int UpdateUserRank()
        {
            int playersIndex = userIndex - 1;
            uint userRanking = user.ranking;
            uint prevUserRanking = userRanking;

            // Walks upward from the entry just above the user while that entry's score does not
            // exceed the user's. It stops at the top of the list or at a higher score.
            while (playersIndex >= 0 && leaguesPlayers[playersIndex].score <= user.score)
            {
                LeaguesPlayer playerAbove = leaguesPlayers[playersIndex];

                // With a strictly lower score the user passes this player. Different ranks swap. A
                // shared rank stays with the user, and the passed player drops by one.
                if (playerAbove.score < user.score)
                {
                    if (playerAbove.ranking != userRanking)
                    {
                        userRanking = playerAbove.ranking;
                        playerAbove.ranking = user.ranking;
                        user.ranking = userRanking;
                    }
                    else
                    {
                        playerAbove.ranking++;
                    }

                    leaguesPlayers[playersIndex] = user;
                    leaguesPlayers[playersIndex + 1] = playerAbove;

                    userIndex--;
                }
                else if(playerAbove.ranking < user.ranking)
                {
                    user.ranking = playerAbove.ranking;
                    break;
                }

                playersIndex--;
            }

            // The user's ranking only decreases in this loop, so the unsigned difference cannot wrap.
            return (int)(prevUserRanking - user.ranking);
        }
    }
}
