namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Accepts the buddy request of a player at the table; both players then get "newBuddy".
	/// </summary>
	public class AcceptBuddy : XtRequestBase
	{
		public string zid;

		/// <summary>
		/// The name the request came with, shown to the new buddy.
		/// </summary>
		public string name;

		public override string commandKey
		{
			get { return "acceptBuddy"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddString("zid", zid);
			paramObj.AddString("name", name);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
