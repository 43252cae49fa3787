namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Pays gold to enter a later round of a shootout. The server answers with the player's
	/// shootout state (userShootoutState), or buyRoundSkippingTooExpensive when the gold does not
	/// cover it.
	/// </summary>
	public class BuyRoundSkipping : XtRequestBase
	{
		public const string Command = "buyRoundSkipping";

		public int shootoutId;
		public int round;

		public override string commandKey
		{
			get { return Command; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameLobby);
			dataObject.AddString(CommandKey, commandKey);
			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddNumber("shootoutId", shootoutId);
			paramObj.AddNumber("round", round);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
