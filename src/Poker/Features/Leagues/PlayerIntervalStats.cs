/*
 * Plain holder for a player's results in one interval. The tier defaults to -1 until it is
 * assigned.
 */
namespace Wellezo.Poker.Features.Leagues
{
    public class PlayerIntervalStats
    {
        public bool statsExist;
        public uint intervalId;
        public int rank;
        public ulong score;
        public ulong leaguesPoints;

        public int tier = -1;
    }
}
