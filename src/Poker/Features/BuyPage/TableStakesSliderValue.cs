namespace Wellezo.Poker.Features.BuyPage
{
    /// <summary>
    /// One stop of a stakes slider: a table's blinds and minimum buy-in for a player count.
    /// </summary>
    public class TableStakesSliderValue
    {
        public TableStakesSliderValue(int playerCount, long minimumBuyIn, long smallBlind, long bigBlind)
        {
            this.playerCount = playerCount;
            this.minimumBuyIn = minimumBuyIn;
            this.smallBlind = smallBlind;
            this.bigBlind = bigBlind;
        }

        public int playerCount { get; private set; }

        public long minimumBuyIn { get; private set; }

        public long smallBlind { get; private set; }

        public long bigBlind { get; private set; }
    }
}
