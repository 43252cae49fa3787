namespace Wellezo.Casino.Platform.Zoom
{
	/// <summary>
	/// The Zoom heartbeat, "version ping"; the server answers with ping, which the session does
	/// not route.
	/// </summary>
	public class Ping : ZoomRequestPacket
	{
		public override string commandKey
		{
			get { return "ping"; }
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
			// The send time (UTC ticks) lets the server log the round trip.
			AppendKeyedItem("t", System.DateTime.UtcNow.Ticks.ToString());
		}
	}
}
