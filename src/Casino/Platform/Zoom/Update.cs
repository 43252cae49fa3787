namespace Wellezo.Casino.Platform.Zoom
{
	/// <summary>
	/// Tells Zoom where the player is now, so that their friends see it: the game server and room,
	/// and at a table its stakes ("small/big blind").
	/// </summary>
	public class Update : ZoomRequestPacket
	{
		public string zid;

		public string smartfoxServerId;

		public string smartfoxRoomId;

		/// <summary>
		/// Null in the lobby, where it is left out.
		/// </summary>
		public string stakes;

		public override string commandKey
		{
			get { return "update"; }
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
			AppendKeyedItem("server", smartfoxServerId);
			AppendKeyedItem("room", smartfoxRoomId);
			if (!string.IsNullOrEmpty(stakes))
			{
				AppendKeyedItem("stakes", stakes);
			}
		}
	}
}
