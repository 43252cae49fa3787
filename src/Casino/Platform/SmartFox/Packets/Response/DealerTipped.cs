using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// DealerTipped is sent by the server when a player tipped the dealer (tipTheDealer): the seat
	/// and the chips it gave. "%xt%dealerTipped%room%seat%amount%".
	/// </summary>
	[SmartFoxPacket]
	public class DealerTipped : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "dealerTipped";

		[SPath(RoomPacketElementIndex.Data)]
		public int seatNumber;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public long amount;

		public override string commandKey
		{
			get { return Command; }
		}
	}
}
