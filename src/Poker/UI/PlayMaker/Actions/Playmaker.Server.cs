/*
 * PlayMaker state action that fires isTrue when the user counts as being in the lobby and isFalse
 * otherwise, and can recheck every frame.
 */
using Wellezo.Casino;
using Wellezo.Poker.Smartfox;
using HutongGames.PlayMaker;
using Wellezo.Casino.Smartfox;

namespace Wellezo.Poker.UI.PlayMaker.Actions
{
	[Tooltip("Sends Events based on whether or not the current user is in the lobby.")]
	[ActionCategory("Poker")]
	public class LobbyTest : FsmStateAction
	{
		public const string PokerActionCategory = "Poker";

		[Tooltip("Event to send if the Bool variable is True.")]
		public FsmEvent isTrue;

		[Tooltip("Event to send if the Bool variable is False.")]
		public FsmEvent isFalse;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			isTrue = null;
			isFalse = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			CheckIfUserIsInLobby();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			CheckIfUserIsInLobby();
		}

		/// <summary>
		/// The active session must be a PokerSession, and a roomId equal to 1 yields isTrue. With
		/// no such session, the result defaults to true after an error is logged.
		/// </summary>
		private void CheckIfUserIsInLobby()
		{
			bool isInLobby = true;

			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			
			if(pokerSession != null)
			{
				isInLobby = (pokerSession.roomId == 1);
			}
			else
			{
				Singleton<Log>.instance.Error("Current active Poker session is null!");
			}
			
			Fsm.Event(isInLobby ?  isTrue : isFalse);
		}
	}
}
