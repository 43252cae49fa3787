namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Asks to rejoin the table the player was at, with the rejoin data of the login reply. The
	/// server answers with "hyperJoin" naming the table, or joinKO.
	/// </summary>
	public class HyperJoin : XtRequestBase
	{
		public int server;

		public int room;

		/// <summary>
		/// The rejoin type of the login reply: 0 play, 1 modifying, 2 trivial.
		/// </summary>
		public int roomType;

		public string pass;

		public long timestamp;

		public override string commandKey
		{
			get { return "hyperJoin"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameLobby);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddNumber("server", server);
			paramObj.AddNumber("room", room);
			paramObj.AddNumber("roomType", roomType);
			paramObj.AddString("pass", pass);
			paramObj.AddLong("timestamp", timestamp);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
