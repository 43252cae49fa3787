using Wellezo.Casino.JSON;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.Zoom.Packets.Response
{
	/// <summary>
	/// A friend asking the player to join them, pushed by Zoom in the form of an update:
	/// "version invite snid:uid serverId roomId stakes", naming where the friend sits.
	/// </summary>
	[ZoomPacket]
	public class FriendInvite : FriendUpdate, IZoomPacket
	{
		public new const string Command = "invite";

		public new string commandKey
		{
			get { return Command; }
		}

		public new string actionKey
		{
			get { return Command; }
		}

		public override string ToString()
		{
			return string.Format("[FriendInvite] snUid={0} serverId={1} roomId={2} stakes={3}", snUid, serverId, roomId, stakes);
		}
	}
}
