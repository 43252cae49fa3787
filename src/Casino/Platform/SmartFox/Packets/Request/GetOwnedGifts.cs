namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Asks for the ids of the gifts the player owns; the answer is "userGifts2". From the lobby
	/// it goes to the zone's extension, from a table to the table's.
	/// </summary>
	public class GetOwnedGifts : XtRequestBase
	{
		public bool sentFromLobby;

		public override string commandKey
		{
			get { return "getUserGifts2"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, sentFromLobby ? XtNameLobby : XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);
			dataObject.AddObject(ParamKey, new SmartFoxDataObject());
		}
	}
}
