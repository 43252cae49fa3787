/*
 * Builds the ignoreBuddy request for the table's gameRoom extension, naming the ignored player by
 * zid in the parameter object.
 */
namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Ignores the buddy requests of one player.
	/// </summary>
	public class IgnoreBuddy : XtRequestBase
	{
		/// <summary>
		/// Written unchecked under the key zid each time the request is turned into XML.
		/// </summary>
		public string zid;

		public override string commandKey
		{
			get { return "ignoreBuddy"; }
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
