using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The tournament is moving players between tables; the balancing message shows for the given
	/// time.
	/// </summary>
	[SmartFoxPacket]
	public class SeatingArrangementsUpdated : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "seatingArrangementsUpdated";

		[SPath(RoomPacketElementIndex.Data)]
		public long durationInMilliseconds;

		public override string commandKey
		{
			get { return Command; }
		}
	}
}
