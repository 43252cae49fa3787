/*
 * Reads the "bC" shout, whose data element holds the new big blind as a single long that SPath
 * fills in.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class BlindsChange : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region statics
		public const string Command = "bC";
		#endregion

		[SPath(RoomPacketElementIndex.Data)]
		public long newBigBlind;
		
		public override string commandKey 
		{
			get { return Command; }
		}
	} // end class BlindsChange
}
