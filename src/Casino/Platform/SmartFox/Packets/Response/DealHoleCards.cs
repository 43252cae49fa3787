using System;
using System.Collections.Generic;


using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Temporary packet.. does so that we can at least see something 
	/// </summary>
	[SmartFoxPacket]
	public class DealHoleCards : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "dealHoles";
		/// <summary>
		/// Fixed positions: seat at 4, cards as rank/suit pairs at 5 to 8, small blind seat at 9,
		/// dealt seats from 10.
		/// </summary>
		private const int FirstCardRankIndex = 5;
		private const int FirstCardSuitIndex = 6;
		private const int SecondCardRankIndex = 7;
		private const int SecondCardSuitIndex = 8;
		private const int SeatsDealtStartingIndex = 10;
		#endregion
		
		#region Properties
		[SPath(4)]
		public int seatNumber;
		
		public List<int> seatsDealt { get; private set; }
		
		public SmartfoxCard[] holeCards;
		
		[SPath(9)]
		public int smallBlindSeatNumber;
		
		public override string commandKey
		{
			get { return Command; }
		}
		#endregion
		
		#region Metohds
		/// <summary>
		/// Constructor
		/// </summary>
		public DealHoleCards() : base()
		{
			// Parse appends to this list and never clears it.
			seatsDealt = new List<int>();
			holeCards = new SmartfoxCard[2];
		}
		
		#endregion
		
		#region Packet Parsing Overrides
		
		/// <summary>
		/// Overrides the base set data method
		/// </summary>
		public override bool Parse(string[] data)
		{
			//Getting the hole cards for the owner of the qire
			holeCards[0] = SmartfoxCard.Parse(data[FirstCardRankIndex], data[FirstCardSuitIndex]);
			// Both cards are read by index without a length check, so fewer than nine elements
			// throw.
			holeCards[1] = SmartfoxCard.Parse(data[SecondCardRankIndex], data[SecondCardSuitIndex]);
			
			//Getting the total number of seats that will be dealte
			for(int i = SeatsDealtStartingIndex, c = (data.Length -1); i < c ; i++)
			{
				seatsDealt.Add(Convert.ToInt32(data[i]));
			}
			
			return true;
		}
		#endregion
	}
}
