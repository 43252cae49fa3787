/*
 * Reads a "bustOutMonetization" shout. The data element holds the chip amount and the next element
 * holds the seat; both are kept in private fields and exposed through read-only properties.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class BustOutMonetization : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "bustOutMonetization";
		
		public override string commandKey {
			get { return Command; }
		}
		
		[SPath(RoomPacketElementIndex.Data)]
		private long _chips;
		
		[SPath(RoomPacketElementIndex.Data + 1)]
		private int _seatNumber;
		
		public long chips 
		{
			get { return _chips; }
		}
		
		public int seatNumber
		{
			get { return _seatNumber; }
		}
		
		
	}
}
