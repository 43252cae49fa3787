using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A buddy request was accepted; names the new buddy and their picture.
	/// </summary>
	[SmartFoxPacket]
	public class NewBuddy : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "newBuddy";

		[SPath(RoomPacketElementIndex.Data)]
		public string zid;

		[SPath(RoomPacketElementIndex.Data + 1)]
		public string name;

		[SPath(RoomPacketElementIndex.Data + 2)]
		public string profilePicture;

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
