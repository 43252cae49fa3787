/*
 * Extends SmartfoxCard with a usedInBestHand flag, which starts false unless the four-argument
 * constructor sets it; Hand clears it before each best-hand calculation, and the accessor methods
 * set or read it.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.Poker;

namespace Wellezo.Poker.HandStrengthMeter
{
	public class HandStrengthMeterCard : SmartfoxCard
	{
		private bool usedInBestHand;

		public HandStrengthMeterCard(SmartfoxCard card) : base(card.rank, card.suit)
		{
			usedInBestHand = false;
		}

		/// <summary>
		/// Card's rank and suit are cast to int before reaching the base constructor.
		/// </summary>
		public HandStrengthMeterCard(Card card) : base((int)card.rank, (int)card.suit)
		{
			usedInBestHand = false;
		}

		/// <summary>
		/// Parameters come suit first, but the base constructor takes rank first.
		/// </summary>
		public HandStrengthMeterCard(Card.Suit s, Card.Rank r) : base(r, s)
		{
			usedInBestHand = false;
		}

		public HandStrengthMeterCard(Card.Suit s, Card.Rank r, bool usedInBestHand) : base(r, s)
		{
			this.usedInBestHand = usedInBestHand;
		}

		public static HandStrengthMeterCard cardWithSuitAndRank(Card.Suit suit, Card.Rank rank)
		{
			return new HandStrengthMeterCard(suit, rank);
		}

		public void ClearIsUsedInBestHandFlag()
		{
			usedInBestHand = false;
		}

		public void SetIsUsedInBestHandFlag(bool b)
		{
			usedInBestHand = b;
		}

		public bool IsUsedInBestHand()
		{
			return usedInBestHand;
		}
	}
}
