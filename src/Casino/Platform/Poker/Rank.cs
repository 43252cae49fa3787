using System;
using System.Globalization;

namespace Wellezo.Casino.Platform.Poker
{
	/// <summary>
	/// Reads card ranks as the server writes them: the rank number, 2 to 14, sometimes with a
	/// decimal part ("12.0").
	/// </summary>
	public static class Rank
	{
		public const int Lowest = (int)Card.Rank.Two;

		public const int Highest = (int)Card.Rank.Ace;

		/// <summary>
		/// Throws FormatException for text that is not a number from 2 to 14.
		/// </summary>
		public static Card.Rank Parse(string text)
		{
			int value = (int)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			if (value < Lowest || value > Highest)
			{
				throw new FormatException(string.Format("Invalid card rank \"{0}\"", text));
			}
			return (Card.Rank)value;
		}
	}
}
