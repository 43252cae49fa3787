/*
 * Reads a "defaultWinner" shout. SPath supplies the seat and the winner's stack, and Parse
 * collects the pot numbers that follow them into potsWon.
 */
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
	public class DefaultWinner : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "defaultWinner";
		#endregion
		
		#region Properties
		[SPath(RoomPacketElementIndex.Data)]
		public int seat;
		
		[SPath(RoomPacketElementIndex.Data + 1)]
		public long winnerTableStack;
		
		public HashSet<int> potsWon;
		
		public override string commandKey
		{
			get { return Command; }
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Constructor
		/// </summary>
		public DefaultWinner() : base()
		{
			potsWon = new HashSet<int>();
		}
		#endregion
		
		#region Packet Parsing Overrides
		/// <summary>
		/// Overrides the base packet method
		/// </summary>
		public override bool Parse(string[] data)
		{
			// Pots start two slots past the data element, and the loop stops one short of the end,
			// skipping the last element. With elements seat, stack, "0", "1" and a final element,
			// potsWon becomes {0, 1}. Duplicates collapse in the HashSet.
			int startingIndex = RoomPacketElementIndex.Data + 2;
			// A shorter packet returns false; a packet of exactly startingIndex elements passes
			// but adds no pots.
			if(data.Length < startingIndex)
			{
				return false;
			}
			for(int index = startingIndex, c = (data.Length - 1); index < c; index++)
			{
				potsWon.Add(Convert.ToInt32(data[index]));
			}

			return true;
		}
		
		#endregion
	}
}
