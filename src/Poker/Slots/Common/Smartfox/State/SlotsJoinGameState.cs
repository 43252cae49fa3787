/*
 * Handles the responses that follow the room list: joining a room and joining the slots game. A
 * join-room response is only logged and broadcast. A join-game response is checked first. A
 * missing status flag is logged, and an error flag shows a popup; both cases return false and
 * leave the machine in this state. On success it broadcasts the game id, the current machine and
 * the smart bet, then requests SlotsSpinState.
 */
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;

using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

namespace Wellezo.Poker.Slots.Common.Smartfox.State
{
	public class SlotsJoinGameState : SlotsState
	{
		#region Constants
		
		private const string Name = "SlotsJoinGameState";

		#endregion
		
		#region Public Variables
		
		public override string name
		{
			get { return SlotsJoinGameState.Name; }
		}

		#endregion
		
		#region Public Methods
		
		public SlotsJoinGameState(SlotsStateMachine machine) : base(machine)
		{
			// Only these two command keys are registered, so this state answers to nothing else.
			AddSupportedCommand("JoinCasinoRoom", JoinRoomReceived);
			AddSupportedCommand("CasinoSlotsJoinGame", SlotsJoinGameReceived);
		}

		private bool JoinRoomReceived(string cmdName, ISmartFoxPacket packet)
		{
			Singleton<Log>.instance.Channel(SlotsSession.LogChannel, "JoinRoom Received: " + packet.ToString());
			NotifyJoinRoomReceived();
			
			// Returns true without checking the packet. The state does not change, so the
			// join-game response can follow.
			return true;
		}
		
		private bool SlotsJoinGameReceived(string cmdName, ISmartFoxPacket packet)
		{
			// This is compared with isError, so the popup branch runs when the server sets isError
			// to true.
			const bool successFlag = true;

			Singleton<Log>.instance.Channel(SlotsSession.LogChannel, "SlotsJoinGame Received: " + packet.ToString());
			
			// A direct cast, so a packet of another type throws instead of becoming null.
			SlotsJoinGame joinGameResponse = (SlotsJoinGame)packet;

			// isError has three cases: null means no flag, true means an error, false means
			// success.
			if (joinGameResponse.isError == null)
			{
				Singleton<Log>.instance.Error("joinGameResponse didn't have a status flag: " + joinGameResponse.ToString());
				return false;
			}
			else if (joinGameResponse.isError == successFlag)
			{
				ShowErrorPopup("joinGameResponse", string.Format("{0}: {1}", joinGameResponse.GetErrorCode(), joinGameResponse.GetErrorMessage()));
				return false;
			}
			// Listeners hear about the joined game before the state change to spinning is
			// requested.
			NotifySlotsJoinGameRecieved(joinGameResponse.gameId, joinGameResponse.currentMachine, joinGameResponse.smartBet);
			
			// request to go into the game
			this.stateMachine.RequestState(new SlotsSpinState(this.stateMachine));
			return true;
		}

		private void NotifyJoinRoomReceived()
		{
			this.stateMachine.session.BroadcastJoinRoomReceived();
		}
		
		private void NotifySlotsJoinGameRecieved(string gameId, string currentMachine, long smartBet)
		{
			this.stateMachine.session.BroadcastSlotsJoinGameRecieved(gameId, currentMachine, smartBet);
		}
		#endregion
	}
}
