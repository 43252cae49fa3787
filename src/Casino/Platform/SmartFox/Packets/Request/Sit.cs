namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Takes a seat at the current table with a buy-in. Seat -1 asks for any free seat; the round
	/// is sent only for shootout tables.
	/// </summary>
	public class Sit : XtRequestBase
	{
		public int seatNumber;

		public long buyInAmount;

		public bool autoRebuy;

		public bool autoTopOff;

		public bool handStrengthMeterOn;

		public bool isFastRollingReboot;

		public bool postToPlay;

		public bool rakeEnabled;

		public int? round;

		public override string commandKey
		{
			get { return "sit"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddString(NameKey, XtNameGameRoom);
			dataObject.AddString(CommandKey, commandKey);

			SmartFoxDataObject paramObj = new SmartFoxDataObject();
			// The seat travels under the key sit, as in the other table requests.
			paramObj.AddNumber("sit", seatNumber);
			paramObj.AddLong("buyIn", buyInAmount);
			paramObj.AddBoolean("autoRebuy", autoRebuy);
			paramObj.AddBoolean("autoTopOff", autoTopOff);
			paramObj.AddBoolean("hsm", handStrengthMeterOn);
			paramObj.AddBoolean("fastRollingReboot", isFastRollingReboot);
			paramObj.AddBoolean("postToPlay", postToPlay);
			paramObj.AddBoolean("rake", rakeEnabled);
			if (round != null)
			{
				paramObj.AddNumber("round", round.Value);
			}
			dataObject.AddObject(ParamKey, paramObj);
		}
	}
}
