/*
 * Tracks the current slot bet as a position in a list of allowed bet increments and raises
 * BetAmountChanged with the old and new amounts whenever a method sets the bet. Call
 * SetBetIncrements first, because every other method indexes into that list.
 */
using System.Collections.Generic;
using Wellezo.Casino;

using Wellezo.Poker.Slots.Common.Auth;

namespace Wellezo.Poker.Slots.Common.Model
{
    public class SlotMachineBetModel
    {
        public delegate void PropertyChangedEventHandler<T>(T oldValue, T newValue);
        public event PropertyChangedEventHandler<long> BetAmountChanged;

        public long betAmount { get; private set; }

        private List<int> bets;
        private int betIndex;

        /// <summary>
        /// The list must hold at least one entry, because the bet resets to its first element.
        /// </summary>
        public void SetBetIncrements(List<int> betIncrements)
        {
            this.bets = betIncrements;
            this.betIndex = 0;
            this.SetBetAmount(this.bets[0]);
        }

        public void IncreaseBetAmount()
        {
            this.betIndex++;

            // Stepping past the last increment wraps around to the first one.
            if (this.betIndex >= this.bets.Count)
            {
                this.betIndex = 0;
            }

            this.SetBetAmount(this.bets[this.betIndex]);
        }

        public void DecreaseBetAmount()
        {
            this.betIndex--;

            // Stepping below the first increment wraps around to the last one.
            if (this.betIndex < 0)
            {
                this.betIndex = this.bets.Count - 1;
            }

            this.SetBetAmount(this.bets[this.betIndex]);
        }

        public void SetSmartBet(long smartBetAmount)
        {
            // The bet changes only if the amount matches an increment exactly. Otherwise the index
            // and the bet stay as they were.
            for (int i = this.bets.Count - 1; 0 <= i; i--)
            {
                if (this.bets[i] == smartBetAmount)
                {
                    this.betIndex = i;
                    this.SetBetAmount(smartBetAmount);
                    break;
                }
            }
        }
        
        public void AdjustBetAmount()
        {
            long userChips = SlotsUserData.instance.chips;

            // The bet is lowered only when the user can't cover it.
            if (userChips >= this.betAmount)
            {
                return;
            }

            // Scanning from the end picks the last increment that fits the chips. With bets [100,
            // 500, 1000], a bet of 1000 and 700 chips, index 1 is chosen and the bet becomes 500.
            // If no increment fits, the bet stays unchanged.
            for (int i = this.bets.Count - 1; 0 <= i; i--)
            {
                if (this.bets[i] <= userChips)
                {
                    this.betIndex = i;
                    this.SetBetAmount(this.bets[this.betIndex]);
                    break;
                }
            }
        }

        private void SetBetAmount(long betAmount)
        {
            long oldBetAmount = this.betAmount;
            this.betAmount = betAmount;

            // The event is raised even when the new amount equals the old one.
            if (this.BetAmountChanged != null)
            {
                BetAmountChanged(oldBetAmount, this.betAmount);
            }
        }
    }
}
