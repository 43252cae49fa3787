using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Request
{
	/// <summary>
	/// Joins one room of the casino zone's room list; the answer is the JSON "JoinCasinoRoom".
	/// </summary>
	public class CasinoJoinRoom : CasinoRequestBase
	{
		public CasinoJoinRoom(int roomId)
		{
			this.roomId = roomId;
		}

		public override string commandKey
		{
			get { return "JoinCasinoRoom"; }
		}

		/// <summary>
		/// The room is sent as a string, like the other casino requests' parameters.
		/// </summary>
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			SmartFoxDataObject paramObject = new SmartFoxDataObject();
			paramObject.AddString(CommandParamKey, commandKey);
			paramObject.AddString("roomId", roomId.ToString());

			dataObject.AddObject(ParamKey, paramObject);
			dataObject.AddString(NameKey, XtNameCasinoGame);
			dataObject.AddString(CommandKey, commandKey);
		}
	}
}
