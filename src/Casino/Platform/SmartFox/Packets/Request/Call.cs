namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Checks, or calls the bet the player faces, at the current table. The server answers every player at the table with
	/// the "call" push.
	/// </summary>
	public class Call : XtRequestBase
	{
		public const string Command = "call";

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
