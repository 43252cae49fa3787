using System;
using System.Collections.Generic;
using System.Globalization;
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response.Winners
{
	/// <summary>
	/// Sent at a showdown: every hand shown, with the seat's stack after the payout and the chips
	/// it won (0 for a shown hand that lost).
	/// "%xt%winners%room%seat%tableStack%chipsWon%rank1%suit1%rank2%suit2%...%", seven pieces per
	/// hand.
	/// </summary>
	[SmartFoxPacket]
	public class WinnersResponse : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "winners";

		private const int PiecesPerHand = 7;

		/// <summary>
		/// Every hand shown down, winners and losers, in the order of the message.
		/// </summary>
		public List<Winner> shownHands { get; private set; }

		/// <summary>
		/// The shown hands that won chips.
		/// </summary>
		public List<Winner> winners { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		public WinnersResponse() : base()
		{
			shownHands = new List<Winner>();
			winners = new List<Winner>();
		}

		/// <summary>
		/// A message with no complete hand, or a piece that is not a number, is rejected.
		/// </summary>
		public override bool Parse(string[] data)
		{
			int start = RoomPacketElementIndex.Data;
			// The last piece is the empty one after the closing '%'.
			int end = data.Length - 1;
			for (int index = start; index + PiecesPerHand <= end; index += PiecesPerHand)
			{
				Winner hand = new Winner();
				if (!int.TryParse(data[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out hand.seatNumber)
					|| !long.TryParse(data[index + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out hand.winnerTableStack)
					|| !long.TryParse(data[index + 2], NumberStyles.Integer, CultureInfo.InvariantCulture, out hand.chipsWon))
				{
					return false;
				}
				try
				{
					hand.holeCards.Add(SmartfoxCard.Parse(data[index + 3], data[index + 4]));
					hand.holeCards.Add(SmartfoxCard.Parse(data[index + 5], data[index + 6]));
				}
				catch (FormatException)
				{
					return false;
				}

				shownHands.Add(hand);
				if (hand.chipsWon > 0)
				{
					winners.Add(hand);
				}
			}
			return shownHands.Count > 0;
		}
	}

	/// <summary>
	/// One hand of a showdown.
	/// </summary>
	public class Winner
	{
		public int seatNumber;

		/// <summary>
		/// The seat's table stack after the pots were paid.
		/// </summary>
		public long winnerTableStack;

		public long chipsWon;

		public List<SmartfoxCard> holeCards = new List<SmartfoxCard>(2);
	}
}
