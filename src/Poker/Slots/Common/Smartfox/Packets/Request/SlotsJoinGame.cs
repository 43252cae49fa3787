/*
 * Builds the request that asks the server to join a slots game for a theme in a room.
 * PopulateDataObject nests the command name, theme and room id under ParamKey, then adds the
 * extension name and command at the top level.
 */
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Request
{
	public class SlotsJoinGame: CasinoRequestBase
	{
		private string theme;
		
		public SlotsJoinGame(int roomId, string theme)
		{
			this.roomId = roomId;
			this.theme = theme;
		}
		
		public override string commandKey
		{
			get 
			{
				return "CasinoSlotsJoinGame";
			}
		}
		
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			SmartFoxDataObject paramObject = new SmartFoxDataObject();
			paramObject.AddString(CommandParamKey, commandKey);
			paramObject.AddString("themeName", this.theme);
			// The room id is sent as text, not as a number.
			paramObject.AddString("roomId", this.roomId.ToString());
			
			dataObject.AddObject(ParamKey, paramObject);
			dataObject.AddString(NameKey, XtNameCasinoGame);
			dataObject.AddString(CommandKey, commandKey);
		}
	}
}
