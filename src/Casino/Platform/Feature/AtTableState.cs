using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Smartfox.States;

namespace Wellezo.Casino.Platform.Feature
{
	/// <summary>
	/// State of the poker session's state machine while the player is at a table. A request to
	/// return to the lobby joins the lobby room and hands over to LobbyState, whose join reply
	/// raises "ReturnedToLobby". A table join the server makes on its own (a tournament moving
	/// the player) goes to FindingTableState, as do the requests for another table sent from the
	/// table: a new table from the table selector, the next Jump table after a hand, and a
	/// tournament's next table (play again from its outro).
	/// </summary>
	public class AtTableState : State, IStateEventHandler
	{
		public override string name
		{
			get { return "SFXAtTable"; }
		}

		private PokerSession session
		{
			get
			{
				PokerSession pokerSession = SmartfoxConnectionManager.instance.activeSession as PokerSession;
				parentStateMachine = pokerSession != null ? pokerSession.stateMachine : null;
				return pokerSession;
			}
		}

		public override void OnEnter()
		{
			AddEventHandler(PokerStateMachine.RequestLobby, this);
			AddEventHandler(PokerStateMachine.FindRoom, this);
			AddEventHandler(PokerStateMachine.FindAndBuy, this);
			AddEventHandler(PokerStateMachine.FindJump, this);
			AddEventHandler(PokerStateMachine.FindSitNGo, this);
			AddEventHandler(PokerStateMachine.FindShootout, this);
			PokerSession s = session;
			if (s != null)
			{
				s.AddResponseHandler(JoinOk.Command, OnJoinOk);
			}
		}

		public override void OnExit()
		{
			RemoveEventHandler(PokerStateMachine.RequestLobby, this);
			RemoveEventHandler(PokerStateMachine.FindRoom, this);
			RemoveEventHandler(PokerStateMachine.FindAndBuy, this);
			RemoveEventHandler(PokerStateMachine.FindJump, this);
			RemoveEventHandler(PokerStateMachine.FindSitNGo, this);
			RemoveEventHandler(PokerStateMachine.FindShootout, this);
			PokerSession s = session;
			if (s != null)
			{
				s.RemoveResponseHandler(JoinOk.Command, OnJoinOk);
			}
		}

		public void Execute(State requestingState, string eventKey, object eventData)
		{
			PokerSession s = session;
			if (s == null)
			{
				Log.instance.Error("AtTableState: Got eventKey={0}, but there is no active poker session!", eventKey);
				return;
			}

			if (eventKey != PokerStateMachine.RequestLobby)
			{
				s.stateMachine.RequestState(new FindingTableState(null, eventKey, eventData));
				return;
			}

			SuperJoin joinLobby = new SuperJoin();
			joinLobby.roomToJoin = s.lobbyId;
			s.SendMessage(joinLobby);
			s.stateMachine.RequestState(new LobbyState());
		}

		private void OnJoinOk(string commandName, ISmartFoxPacket packet)
		{
			JoinOk joinOk = packet as JoinOk;
			PokerSession s = session;
			if (joinOk == null || s == null || joinOk.isJoiningLobby)
			{
				return;
			}
			s.stateMachine.RequestState(new FindingTableState(joinOk, true));
		}
	}
}
