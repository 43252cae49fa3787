/*
 * Reads the server's reply to a join request after the base class has checked its status, taking
 * the smart bet, game id and current machine from the top level of the data.
 */
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Response
{
	[SmartFoxPacket]
	public class SlotsJoinGame : SlotsResponseBase
	{
		public const string Command = "CasinoSlotsJoinGame";

		public SlotsJoinGame()
		{
		}

		public override string commandKey { get { return SlotsJoinGame.Command; } }

		#region Response Properties

		public int smartBet { get; private set; }
		public string gameId{ get; private set; }
		public string currentMachine{ get; private set; }
		
		#endregion

		public override bool ParseAfterErrorCheck(SmartFoxDataObject dataObject)
		{
			// Read as an int, then widened when passed on as a long smart bet.
			this.smartBet = dataObject.GetInt("smartBet");
			this.gameId = dataObject.GetString("gameId");
			this.currentMachine = dataObject.GetString("currentMachine");

			// Returns true whatever the status; error details stay in the base class properties.
			return true;
		}

		public override string ToString()
		{
			return "[SlotsJoinGame] GameId=" + this.gameId + " SmartBet=" + this.smartBet;
		}
	}
}
