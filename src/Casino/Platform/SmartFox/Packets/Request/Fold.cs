namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Gives up the hand at the current table. The server answers every player at the table with
	/// the "fold" push.
	/// </summary>
	public class Fold : XtRequestBase
	{
		public const string Command = "fold";

		public override string commandKey
		{
			get { return Command; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);
			dataObject.AddObject(ParamKey, new SmartFoxDataObject());
		}
	}
}
