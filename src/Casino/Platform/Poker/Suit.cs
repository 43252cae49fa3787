using System.Globalization;

namespace Wellezo.Casino.Platform.Poker
{
	/// <summary>
	/// Reads card suits as the server writes them: the suit number, 0 to 3. Any other value, or
	/// text that is not a number, is a card shown face down and reads as Unknown.
	/// </summary>
	public static class Suit
	{
		public static Card.Suit Parse(string text)
		{
			double value;
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return Card.Suit.Unknown;
			}
			int suit = (int)value;
			if (suit < (int)Card.Suit.Clubs || suit > (int)Card.Suit.Spades)
			{
				return Card.Suit.Unknown;
			}
			return (Card.Suit)suit;
		}
	}
}
