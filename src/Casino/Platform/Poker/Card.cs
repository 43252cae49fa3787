namespace Wellezo.Casino.Platform.Poker
{
	/// <summary>
	/// A playing card. Cards are equal when rank and suit are, so they can be used as keys.
	/// </summary>
	public class Card
	{
		/// <summary>
		/// Ranks from Two (2) to Ace (14), the numbers the server sends.
		/// </summary>
		public enum Rank
		{
			Two = 2,
			Three = 3,
			Four = 4,
			Five = 5,
			Six = 6,
			Seven = 7,
			Eight = 8,
			Nine = 9,
			Ten = 10,
			Jack = 11,
			Queen = 12,
			King = 13,
			Ace = 14,
		}

		/// <summary>
		/// Suits 0 to 3, the numbers the server sends. Unknown is a card shown face down.
		/// </summary>
		public enum Suit
		{
			Unknown = -1,
			Clubs = 0,
			Diamonds = 1,
			Hearts = 2,
			Spades = 3,
		}

		public Card(Rank rank, Suit suit)
		{
			this.rank = rank;
			this.suit = suit;
		}

		public Rank rank { get; private set; }

		public Suit suit { get; private set; }

		public override bool Equals(object obj)
		{
			Card other = obj as Card;
			return other != null && other.rank == rank && other.suit == suit;
		}

		public override int GetHashCode()
		{
			return ((int)rank * 8) + (int)suit;
		}

		public override string ToString()
		{
			return string.Format("{0} of {1}", rank, suit);
		}
	}
}
