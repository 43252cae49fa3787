/*
 * Builds the ignoreAllBuddy request for the table's gameRoom extension; since it names no player,
 * its parameter object is sent empty.
 */
namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Ignores all buddy requests from now on.
	/// </summary>
	public class IgnoreAllBuddy : XtRequestBase
	{
		public override string commandKey
		{
			get { return "ignoreAllBuddy"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);
			dataObject.AddObject(ParamKey, new SmartFoxDataObject());
		}
	}
}
