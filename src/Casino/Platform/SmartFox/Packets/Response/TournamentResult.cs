using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// TournamentResult is sent by the server to a player who is out of a tournament or has won
	/// it: the finishing place (1 for the winner), the chips won and the experience earned.
	/// "%xt%tournamentOver%room%place%chipsWon%experience%".
	/// </summary>
	[SmartFoxPacket]
	public class TournamentResult : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "tournamentOver";

		[SPath(RoomPacketElementIndex.Data)]
		public int place;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public long chipsWon;

		[SPath(RoomPacketElementIndex.Data + 2)]
		public long experienceEarned;

		public override string commandKey
		{
			get { return Command; }
		}
	}
}
