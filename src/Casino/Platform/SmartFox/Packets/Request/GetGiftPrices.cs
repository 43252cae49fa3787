namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Asks for the prices of one gift category when sending a gift to a player; the answer is
	/// "giftPrices2". Category 0 is the master list.
	/// </summary>
	public class GetGiftPrices : XtRequestBase
	{
		public string toZid;

		public int categoryId;

		public override string commandKey
		{
			get { return "getGiftPrices2"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddString("toZid", toZid);
			paramObj.AddNumber("categoryId", categoryId);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
