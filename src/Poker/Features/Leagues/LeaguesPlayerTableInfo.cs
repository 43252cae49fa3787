/*
 * Records a player's seat number at a table together with that player's league tier and elite
 * flag, all set once in the constructor.
 */
namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesPlayerTableInfo
    {
        public LeaguesPlayerTableInfo(int seatNumber,
                                        int tier, bool isElite)
        {
            this.seatNumber = seatNumber;
            this.tier = tier;
            this.isElite = isElite;
        }

        public int seatNumber { get; private set; }

        public int tier { get; private set; }

        public bool isElite { get; private set; }
    }
}
