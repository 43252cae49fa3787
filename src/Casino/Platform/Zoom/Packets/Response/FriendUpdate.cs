using Wellezo.Casino.JSON;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.Zoom.Packets.Response
{
	/// <summary>
	/// Where a friend is now, pushed by Zoom when they connect, move or leave:
	/// "version update snid:uid serverId roomId stakes". A server id of -1 means the friend went
	/// offline; the stakes are left out in the lobby.
	/// </summary>
	[ZoomPacket]
	public class FriendUpdate : ZoomResponsePacket, IZoomPacket
	{
		public const string Command = "update";

		public const int Offline = -1;

		[SPath(2)]
		public string snUid;

		[SPath(3)]
		public int serverId = Offline;

		[SPath(4)]
		public int roomId = Offline;

		[SPath(5)]
		public string stakes;

		public string commandKey
		{
			get { return Command; }
		}

		public string actionKey
		{
			get { return Command; }
		}

		public bool isOnline
		{
			get { return serverId != Offline; }
		}

		/// <summary>
		/// An update that names no friend is rejected.
		/// </summary>
		public override bool Parse(string[] data)
		{
			return !string.IsNullOrEmpty(snUid);
		}

		public override string ToString()
		{
			return string.Format("[FriendUpdate] snUid={0} serverId={1} roomId={2} stakes={3}", snUid, serverId, roomId, stakes);
		}
	}
}
