/*
 * Reads a "call" shout. SPath places the bet and the caller's chip total one and two slots past
 * the data element, while Parse fills in the seat by hand.
 */
using System;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Call packet class
	/// </summary>
	[SmartFoxPacket]
	public class Call : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "call";
		#endregion
				
		#region Properties
		public int seatNumber;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public long betAmount;
		
		[SPath(RoomPacketElementIndex.Data + 2)]
		public long callingPlayerChipTotal;
	
		public override string commandKey 
		{ 
			get { return Command; }
		}
		
		public override bool Parse(string[] data)
		{
			// The seat element is split at '.' and only the whole part is converted, so "3.0"
			// becomes 3.
			seatNumber = Convert.ToInt32(data[4].Split('.')[0]);

			return true;
		}
		#endregion
			
	}
}
