using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// The player's chip total changed outside a table (a bonus, a purchase, a gift).
	/// </summary>
	[SmartFoxPacket]
	public class PointsUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "pointsUpdate";

		[SPath(RoomPacketElementIndex.Data)]
		public long points = -1;

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// An update without a total is rejected.
		/// </summary>
		public override bool Parse(string[] data)
		{
			return points >= 0;
		}
	}
}
