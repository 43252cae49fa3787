/*
 * Maps the "callOption" shout; SPath reads chipsToCall as a long from the data element.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Call option packet class
	/// </summary>
	[SmartFoxPacket]
	public class CallOption : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "callOption";
		#endregion
		

		#region Properties
		[SPath(RoomPacketElementIndex.Data)]
		public long chipsToCall;
		
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
	}
}
