namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Answers the table's "requestHeartBeat" with the id it carried, sent to that heartbeat's
	/// room.
	/// </summary>
	public class Heartbeat : XtRequestBase
	{
		/// <summary>
		/// The id of the server heartbeat being answered, "type:timestamp:roomId".
		/// </summary>
		public string id;

		public override string commandKey
		{
			get { return "heartBeat"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddString("id", id);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
