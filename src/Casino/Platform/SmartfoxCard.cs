using Wellezo.Casino.Platform.Poker;

namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// A card as read from a SmartFox packet, where rank and suit come as two numbers.
	/// </summary>
	public class SmartfoxCard : Card
	{
		public SmartfoxCard(Card.Rank rank, Card.Suit suit) : base(rank, suit)
		{
		}

		public SmartfoxCard(int rank, int suit) : base((Card.Rank)rank, (Card.Suit)suit)
		{
		}

		/// <summary>
		/// Reads the rank and suit pieces of a packet, e.g. "14" and "3" for the ace of spades.
		/// Throws FormatException for a rank outside 2 to 14; a suit outside 0 to 3 gives Unknown.
		/// </summary>
		public static SmartfoxCard Parse(string rank, string suit)
		{
			return new SmartfoxCard(Wellezo.Casino.Platform.Poker.Rank.Parse(rank), Wellezo.Casino.Platform.Poker.Suit.Parse(suit));
		}
	}
}
