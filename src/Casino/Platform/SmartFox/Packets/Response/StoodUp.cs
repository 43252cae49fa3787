using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// StoodUp is sent by the server when a player leaves a seat, by choice or because the server
	/// stood the player up. "%xt%stoodUp%room%seat%".
	/// </summary>
	[SmartFoxPacket]
	public class StoodUp : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "stoodUp";

		[SPath(RoomPacketElementIndex.Data)]
		public int seatNumber;

		public override string commandKey
		{
			get { return Command; }
		}
	}
}
