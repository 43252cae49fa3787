using System.Collections.Generic;
using System.Text;

namespace Wellezo.Poker.HandStrengthMeter
{
	/// <summary>
	/// The best hand BestHandCalculator found among a set of cards. Cards are in order of weight:
	/// the cards that make the hand first (quads, then trips, then pairs, each highest rank first;
	/// straights and flushes from their top card down), then the kickers from highest down. Two
	/// pair, for example, gives the higher pair at 0 and 1, the lower pair at 2 and 3 and the
	/// kicker at 4.
	/// </summary>
	public class BestHandResult
	{
		private readonly BestHandCalculator.BestHandType bestHandType;
		private readonly List<HandStrengthMeterCard> cardsInBestHand;
		private readonly int significantCardCount;
		private readonly List<int> rankValues;

		public BestHandResult(BestHandCalculator.BestHandType bestHandType, List<HandStrengthMeterCard> cardsInBestHand, int significantCardCount, List<int> rankValues)
		{
			this.bestHandType = bestHandType;
			this.cardsInBestHand = cardsInBestHand;
			this.significantCardCount = significantCardCount;
			this.rankValues = rankValues;
		}

		public BestHandCalculator.BestHandType GetBestHandType()
		{
			return bestHandType;
		}

		public List<HandStrengthMeterCard> GetCardsInBestHand()
		{
			return cardsInBestHand;
		}

		/// <summary>
		/// The cards that make the hand type, without kickers: both pairs of two pair, all five
		/// cards of a straight, flush or full house, the top card of a high-card hand.
		/// </summary>
		public List<HandStrengthMeterCard> GetSignificantCards()
		{
			return cardsInBestHand.GetRange(0, significantCardCount);
		}

		/// <summary>
		/// The cards of the hand that only break ties, highest first.
		/// </summary>
		public List<HandStrengthMeterCard> GetKickers()
		{
			return cardsInBestHand.GetRange(significantCardCount, cardsInBestHand.Count - significantCardCount);
		}

		/// <summary>
		/// Rank values in the order of the cards, an ace low in a five-high straight counting 1.
		/// Two hands of one type compare on these values from the first on.
		/// </summary>
		public List<int> GetRankValues()
		{
			return rankValues;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(bestHandType);
			builder.Append(" [");
			for (int i = 0; i < cardsInBestHand.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(", ");
				}
				builder.Append(cardsInBestHand[i].rank);
				builder.Append(" of ");
				builder.Append(cardsInBestHand[i].suit);
			}
			builder.Append("]");
			return builder.ToString();
		}
	}
}
