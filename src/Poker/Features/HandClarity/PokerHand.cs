using System;
using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Poker.HandStrengthMeter;

namespace Wellezo.Poker.Features.HandClarity
{
    /// <summary>
    /// A player's best five-card hand at showdown, made from the hole and community cards.
    /// Hands order by type and then by the ranks of their cards in order of weight, which settles
    /// ties and kickers; suits never count.
    /// </summary>
    public class PokerHand : IComparable<PokerHand>
    {
        private readonly BestHandResult result;

        public BestHandCalculator.BestHandType handType
        {
            get { return result.GetBestHandType(); }
        }

        /// <summary>
        /// The cards of the hand in order of weight.
        /// </summary>
        public List<SmartfoxCard> cards { get; private set; }

        /// <summary>
        /// The cards that make the hand type, without kickers.
        /// </summary>
        public List<SmartfoxCard> significantCards { get; private set; }

        public List<SmartfoxCard> kickers { get; private set; }

        public PokerHand(IEnumerable<SmartfoxCard> holeAndCommunityCards)
        {
            List<HandStrengthMeterCard> meterCards = new List<HandStrengthMeterCard>();
            foreach (SmartfoxCard card in holeAndCommunityCards)
            {
                if (card != null)
                {
                    meterCards.Add(new HandStrengthMeterCard(card));
                }
            }

            result = new BestHandCalculator().CalculateBestHandForCards(meterCards);
            cards = ToSmartfoxCards(result.GetCardsInBestHand());
            significantCards = ToSmartfoxCards(result.GetSignificantCards());
            kickers = ToSmartfoxCards(result.GetKickers());
        }

        /// <summary>
        /// Above zero when this hand beats the other (or the other is null), zero for a split.
        /// </summary>
        public int CompareTo(PokerHand other)
        {
            if (other == null)
            {
                return 1;
            }
            return BestHandCalculator.CompareResults(result, other.result);
        }

        /// <summary>
        /// The first kicker that tells this hand from a hand of the same type and same making
        /// cards that it beats, or null when the hands differ before the kickers (or this one
        /// does not win).
        /// </summary>
        public SmartfoxCard GetDecidingKicker(PokerHand other)
        {
            if (other == null || CompareTo(other) <= 0 || BestHandCalculator.TypeWeight(handType) != BestHandCalculator.TypeWeight(other.handType))
            {
                return null;
            }

            List<int> ranks = result.GetRankValues();
            List<int> otherRanks = other.result.GetRankValues();
            int significant = significantCards.Count;
            for (int i = 0; i < significant && i < otherRanks.Count; i++)
            {
                if (ranks[i] != otherRanks[i])
                {
                    return null;
                }
            }
            for (int i = significant; i < ranks.Count && i < otherRanks.Count; i++)
            {
                if (ranks[i] != otherRanks[i])
                {
                    return cards[i];
                }
            }
            return null;
        }

        public override string ToString()
        {
            return result.ToString();
        }

        private static List<SmartfoxCard> ToSmartfoxCards(List<HandStrengthMeterCard> meterCards)
        {
            List<SmartfoxCard> list = new List<SmartfoxCard>(meterCards.Count);
            foreach (HandStrengthMeterCard card in meterCards)
            {
                list.Add(new SmartfoxCard(card.rank, card.suit));
            }
            return list;
        }
    }
}
