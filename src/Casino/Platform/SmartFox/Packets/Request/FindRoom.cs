namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Asks the lobby extension for a table that fits: seats, stakes and speed for hold'em and
	/// jump, the buy-in for a sit and go, round and event for a shootout. Play Now sends none of
	/// these and lets the server pick by the player's bankroll. The server answers findRoom with
	/// the room to join, or findRoomFailure.
	/// </summary>
	public class FindRoom : XtRequestBase
	{
		public const string Command = "findRoom";

		/// <summary>
		/// Kinds of table, sent under "type".
		/// </summary>
		public const string HoldemType = "holdem";
		public const string JumpType = "jump";
		public const string SitNGoType = "sitngo";
		public const string ShootoutType = "shootout";

		public string tableType = HoldemType;
		public bool playNow;
		public int maxPlayers;
		public long smallBlind;
		public long bigBlind;
		public string speed;
		public long buyIn;
		public int? round;
		public int? shootoutId;
		public string subGameMode;
		public string subGameId;

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// Only the fields that were set are sent: zero stakes, an empty speed and missing ids are
		/// left out.
		/// </summary>
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameLobby);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			paramObj.AddString("type", tableType);
			if (playNow)
			{
				paramObj.AddBoolean("playNow", true);
			}
			if (maxPlayers > 0)
			{
				paramObj.AddNumber("maxPlayers", maxPlayers);
			}
			if (smallBlind > 0)
			{
				paramObj.AddLong("smallBlind", smallBlind);
			}
			if (bigBlind > 0)
			{
				paramObj.AddLong("bigBlind", bigBlind);
			}
			if (!string.IsNullOrEmpty(speed))
			{
				paramObj.AddString("speed", speed);
			}
			if (buyIn > 0)
			{
				paramObj.AddLong("buyIn", buyIn);
			}
			if (round != null)
			{
				paramObj.AddNumber("round", round.Value);
			}
			if (shootoutId != null)
			{
				paramObj.AddNumber("shootoutId", shootoutId.Value);
			}
			if (!string.IsNullOrEmpty(subGameMode))
			{
				paramObj.AddString("subGameMode", subGameMode);
			}
			if (!string.IsNullOrEmpty(subGameId))
			{
				paramObj.AddString("subGameId", subGameId);
			}
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
