using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Request
{
	/// <summary>
	/// Asks the casino zone for its rooms of one game type; the answer is the JSON "RoomList".
	/// </summary>
	public class CasinoRoomList : CasinoRequestBase
	{
		/// <summary>
		/// The game type of the rooms wanted, e.g. "CASINO_SLOTS".
		/// </summary>
		public string gameType;

		public override string commandKey
		{
			get { return "RoomList"; }
		}

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			SmartFoxDataObject paramObject = new SmartFoxDataObject();
			paramObject.AddString(CommandParamKey, commandKey);
			paramObject.AddString("gameType", gameType);

			dataObject.AddObject(ParamKey, paramObject);
			dataObject.AddString(NameKey, XtNameCasinoGame);
			dataObject.AddString(CommandKey, commandKey);
		}
	}
}
