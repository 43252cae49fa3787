namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// Where a subscribed player is: online or not, and the server and room they are in.
	/// </summary>
	public class PlayerPresence
	{
		public const string ZidKey = "zid";
		public const string OnlineKey = "online";
		public const string ServerIdKey = "serverId";
		public const string RoomIdKey = "roomId";

		/// <summary>
		/// -1 for the server and room of a player who is offline.
		/// </summary>
		public const int NoId = -1;

		public PlayerPresence(string zid, bool isOnline, int serverId, int roomId)
		{
			this.zid = zid;
			this.isOnline = isOnline;
			this.serverId = serverId;
			this.roomId = roomId;
		}

		/// <summary>
		/// The player's snuid, as subscribed.
		/// </summary>
		public string zid { get; private set; }

		public bool isOnline { get; private set; }

		public int serverId { get; private set; }

		public int roomId { get; private set; }

		/// <summary>
		/// Null when the zid is missing.
		/// </summary>
		public static PlayerPresence FromSmartfoxDataObject(SmartFoxDataObject data)
		{
			if (!data.ContainsKey(ZidKey))
			{
				return null;
			}
			bool online = data.ContainsKey(OnlineKey) && data.GetBool(OnlineKey);
			int serverId = online && data.ContainsKey(ServerIdKey) ? data.GetInt(ServerIdKey) : NoId;
			int roomId = online && data.ContainsKey(RoomIdKey) ? data.GetInt(RoomIdKey) : NoId;
			return new PlayerPresence(data.GetString(ZidKey), online, serverId, roomId);
		}

		public override string ToString()
		{
			return string.Format("[PlayerPresence] zid={0} online={1} serverId={2} roomId={3}", zid, isOnline, serverId, roomId);
		}
	}
}
