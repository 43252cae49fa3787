/*
 * Maps the "buyinError" shout; SPath reads the amount available for a buy-in as a long from the
 * data element.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Buy in error response packet
	/// </summary>
	[SmartFoxPacket]
	public class BuyInError : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "buyinError";
		#endregion		

		#region Properties
		[SPath(RoomPacketElementIndex.Data)]
		public long availableAmount;
		
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion		
	}
}
