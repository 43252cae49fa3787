using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A player reached a new level. Sent for other players at the table too, so zid tells whose
	/// level it is.
	/// </summary>
	[SmartFoxPacket]
	public class UserLevelledUp : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "userLevelledUp";

		[SPath(RoomPacketElementIndex.Data)]
		public string zid;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public int level;

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] data)
		{
			return !string.IsNullOrEmpty(zid);
		}
	}
}
