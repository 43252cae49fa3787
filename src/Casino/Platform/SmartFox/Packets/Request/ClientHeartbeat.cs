namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// The client's own heartbeat; the server answers with "clientHeartbeat" carrying the same id.
	/// It reports the last measured latency and goes to the table's extension while the player is
	/// at a table, to the zone's otherwise.
	/// </summary>
	public class ClientHeartbeat : XtRequestBase
	{
		public ClientHeartbeat(int id, long latencyMilliseconds, long timestamp, int roomId, bool isAtTable)
		{
			this.id = id;
			this.latencyMilliseconds = latencyMilliseconds;
			this.timestamp = timestamp;
			this.roomId = roomId;
			this.isAtTable = isAtTable;
		}

		public int id { get; private set; }

		public long latencyMilliseconds { get; private set; }

		/// <summary>
		/// Send time in UTC ticks.
		/// </summary>
		public long timestamp { get; private set; }

		public bool isAtTable { get; private set; }

		public override string commandKey
		{
			get { return "clientHeartbeat"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, isAtTable ? XtNameGameRoom : XtNameLobby);
			dataObject.AddString(CommandKey, commandKey);

			// The same keys as the response: i for the id, t for the time, l for the latency.
			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddNumber("i", id);
			paramObj.AddLong("t", timestamp);
			paramObj.AddLong("l", latencyMilliseconds);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
