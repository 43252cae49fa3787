using System;

namespace Wellezo.Casino.Platform.Zoom
{
	/// <summary>
	/// The first message on a Zoom connection: who the player is (with the hash and timestamp the
	/// web server issued for Zoom), where they are on the game server, and the friends whose
	/// presence they want, as "snid:uid" ids.
	/// </summary>
	public class ConnectPacket : ZoomRequestPacket
	{
		public string zid;

		public string gameId;

		public string zoomHash;

		public long zoomTimestamp;

		public string name;

		public string image;

		public string smartfoxServerId;

		public string smartfoxRoomId;

		public string[] friends;

		public override string commandKey
		{
			get { return "connect"; }
		}

		public override string actionKey
		{
			get { return commandKey; }
		}

		public override string protocolVersion
		{
			get { return ZoomProtocol.Version; }
		}

		public override void WritePacketFields()
		{
			AppendKeyedItem("zid", zid);
			AppendKeyedItem("game", gameId);
			AppendKeyedItem("hash", zoomHash);
			AppendKeyedItem("ts", zoomTimestamp.ToString());
			AppendKeyedItem("name", Uri.EscapeDataString(name ?? string.Empty));
			AppendKeyedItem("image", Uri.EscapeDataString(image ?? string.Empty));
			AppendKeyedItem("server", smartfoxServerId);
			AppendKeyedItem("room", smartfoxRoomId);
			AppendKeyedItem("friends", friends != null ? string.Join(",", friends) : string.Empty);
		}
	}
}
