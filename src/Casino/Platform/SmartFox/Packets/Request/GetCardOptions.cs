namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Asks which buddy action a player's card offers; the answer is "cardOptions".
	/// </summary>
	public class GetCardOptions : XtRequestBase
	{
		public string zid;

		public override string commandKey
		{
			get { return "getCardOptions"; }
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
