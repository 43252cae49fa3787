namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Sends a buddy request to a player at the same table; the server passes it on as "buddyRequest".
	/// </summary>
	public class AddBuddy : XtRequestBase
	{
		public string zid;

		public override string commandKey
		{
			get { return "addBuddy"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddString("zid", zid);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
