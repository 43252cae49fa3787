/*
 * Builds the spin request for a game. PopulateDataObject places the room id, game id and bet in a
 * nested parameter object, with the extension name and command at the top level.
 */
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Request
{
	public class SlotsSpin : CasinoRequestBase
	{
		private string gameId;
		private long bet;
		
		public SlotsSpin(int roomId, string gameId, long bet)
		{
			this.roomId = roomId;
			this.gameId = gameId;
			this.bet = bet;
		}

		public override string commandKey
		{
			get 
			{
				return "CasinoSlotsSpin";
			}
		}
		
		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			SmartFoxDataObject paramObject = new SmartFoxDataObject();
			paramObject.AddString(CommandParamKey, commandKey);
			paramObject.AddString("roomId", this.roomId.ToString());
			paramObject.AddString("gameId", this.gameId);
			// The bet is sent as text; a long of 2500 is formatted as "2500".
			paramObject.AddString("bet", this.bet.ToString());
			
			dataObject.AddObject(ParamKey, paramObject);
			dataObject.AddString(NameKey, XtNameCasinoGame);
			dataObject.AddString(CommandKey, commandKey);
		}
	}
}
