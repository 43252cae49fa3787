namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Bets or raises at the current table: amount is the player's whole bet for the betting
	/// round. The server answers every player at the table with the "bet" push (or "allin" when it
	/// takes the whole stack).
	/// </summary>
	public class Raise : XtRequestBase
	{
		public const string Command = "raise";

		public long amount;

		public Raise(long amount)
		{
			this.amount = amount;
		}

		public override string commandKey
		{
			get { return Command; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);
			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddLong("amount", amount);
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
