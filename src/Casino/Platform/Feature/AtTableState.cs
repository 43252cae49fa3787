using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Smartfox.States;

namespace Wellezo.Casino.Platform.Feature
{
	/// <summary>
	/// State of the poker session's state machine while the player is at a table. A request to
	/// return to the lobby joins the lobby room and hands over to LobbyState, whose join reply
	/// raises "ReturnedToLobby". Table requests are not taken here: a player changes tables
	/// through the lobby.
	/// </summary>
	public class AtTableState : State, IStateEventHandler
	{
		public override string name
		{
			get { return "SFXAtTable"; }
		}

		public override void OnEnter()
		{
			AddEventHandler(PokerStateMachine.RequestLobby, this);
		}

		public override void OnExit()
		{
			RemoveEventHandler(PokerStateMachine.RequestLobby, this);
		}

		public void Execute(State requestingState, string eventKey, object eventData)
		{
			PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			if (session == null)
			{
				Log.instance.Error("AtTableState: Got eventKey={0}, but there is no active poker session!", eventKey);
				return;
			}
			parentStateMachine = session.stateMachine;

			SuperJoin joinLobby = new SuperJoin();
			joinLobby.roomToJoin = session.lobbyId;
			session.SendMessage(joinLobby);
			session.stateMachine.RequestState(new LobbyState());
		}
	}
}
