using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Bet is sent by the server when a player bets or raises: the seat, the player's total bet
	/// for the betting round and the chips left in front of the player.
	/// "%xt%bet%room%seat%betAmount%chipTotal%".
	/// </summary>
	[SmartFoxPacket]
	public class Bet : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "bet";

		[SPath(RoomPacketElementIndex.Data)]
		public int seatNumber;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public long betAmount;

		[SPath(RoomPacketElementIndex.Data + 2)]
		public long chipTotal;

		public override string commandKey
		{
			get { return Command; }
		}
	}
}
