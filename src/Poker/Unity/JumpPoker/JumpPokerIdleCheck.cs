using UnityEngine;
using System.Collections.Generic;
using Wellezo.Poker.Table;
using Wellezo.Poker.Smartfox;
using Wellezo.Casino.Utility;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.StatTracking;
using Wellezo.Casino.StateMachine;

namespace Wellezo.Poker.Unity.JumpPoker
{
	/// <summary>
	/// Listens on the active session's state machine for "JoinJump", then on the table's events,
	/// and kicks the user after repeated consecutive turn timeouts.
	/// </summary>
	public class JumpPokerIdleCheck : System.IDisposable, IEventListener
	{
		/// <summary>
		/// Consecutive timeouts allowed before the kick: the first timeout brings the count to 1,
		/// and the second brings it to 2 and triggers the kick.
		/// </summary>
		private const int idleLimit = 2;
        private ICancelable jumpPokerFeatureRequest = EmptyCancelable.Instance;
        private bool isJumpLoaded = false;
        private static Dictionary<string, int> eventCounts;

        /// <summary>
        /// Initializes a new instance of the <see cref="Wellezo.Poker.Unity.JumpPoker.JumpPokerIdleCheck"/> class.
        /// This class observes gamestate for idle related events and kicks the user from the jump table after repeated idle turns. It's disposable
        /// </summary>
        public JumpPokerIdleCheck()
        {
            //Listen for new active SmartFoxSessions
            SmartfoxConnectionManager.instance.newActiveSession += OnNewActiveSession;

			PokerSession sfxPokerGame = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			if (sfxPokerGame != null)
            {
                sfxPokerGame.stateMachine.globalEventHandler += JoinedJump;
            }
			else
            {
				Log.instance.Warning("null active session, will register session listeners upon new session");
			}

            // Table events are ignored until this request succeeds. On failure the object disposes
            // itself.
            jumpPokerFeatureRequest = CasinoApp.instance.features.Request<JumpPokerFeature>(OnJumpLoaded, OnJumpFailed, false);

            //If already loaded, make sure we are zero'd out
            JumpPokerFeature jpFeature = CasinoApp.instance.features.GetCached<JumpPokerFeature>();
            if(jpFeature != null)
                jpFeature.numTimesIdle = 0;
        }

		/// <summary>
		/// Disposes this object
		/// </summary>
		public void Dispose()
		{
			// Only the current session is unhooked here. Earlier sessions were unhooked when the
			// next one became active.
			PokerSession sfxPokerGame = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			if (sfxPokerGame != null && sfxPokerGame.stateMachine != null)
			{
				sfxPokerGame.stateMachine.globalEventHandler -= JoinedJump;
			}

            SmartfoxConnectionManager.instance.newActiveSession -= OnNewActiveSession;

			//Unregister but do not get/create the state machine
			PokerTableFeature pokerTableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
			if(pokerTableFeature != null && pokerTableFeature.tableStateMachine != null)
			{
				pokerTableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}

            // Dispose can run twice (once from OnJumpFailed, then again by the owner), and the
            // first call leaves this null.
            if (jumpPokerFeatureRequest != null)
            {
                jumpPokerFeatureRequest.Cancel();
                jumpPokerFeatureRequest = null;
            }
		}

        public void IdleCheck()
        {
            PokerSession sfxPokerGame = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (sfxPokerGame == null)
            {
                return;
            }

            JumpPokerFeature jpFeature = CasinoApp.instance.features.GetCached<JumpPokerFeature>("feature.UnifiedClient.JumpPoker");
            if (jpFeature == null)
            {
                return;
            }

            // The kick happens at the limit or above, not only at exactly the limit.
            if (jpFeature.numTimesIdle >= idleLimit)
            {
                // Reset before kicking so the next jump table starts from zero.
                jpFeature.numTimesIdle = 0;
                sfxPokerGame.JumpRoomIdleKick();
            }
        }

        private void OnJumpLoaded(JumpPokerFeature jumpPoker)
        {
            //ready to start idle timeout
            isJumpLoaded = true;
        }

        private void OnJumpFailed()
        {
            Log.instance.Error("JumpIdleCheck: Failed to load JumpPokerFeature");
            this.Dispose();
        }

        private void JoinedJump(State requestingState, string eventKey, object eventData)
        {
            //JoinJump happens right before we accept the client into the seat, so at this point we
            // should start listening to events from the table
            if(eventKey.Equals("JoinJump")) {
                PokerTableFeature pokerTableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
                if(pokerTableFeature != null && pokerTableFeature.tableStateMachine != null) {
                    pokerTableFeature.tableStateMachine.SubscribeToAllEvents(this);
                } else {
                    Log.instance.Channel("JumpPoker", "TableFeature or it's state machine is null when trying to join a jump table");
                }
            }
        }

        /// <summary>
        /// Handle game events. This switches over events of interest and takes necessary action
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="dictionary">Dictionary.</param>
        public void OnGameEvent(string name, CheckableDictionary dictionary)
        {
            //make sure we are all loaded
            if (!isJumpLoaded)
            {
                return;
            }

            PokerTableFeature tableModel = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableModel == null || tableModel.table == null)
            {
                Log.instance.Error("JumpPokerIdleCheck: Got a gameEvent={0}, but there is no loaded table feature", name);
                return;
            }

            if (tableModel.table.config == null ||
                tableModel.table.config.gameType != TableConfiguration.GameType.Jump)
            {
                return;
            }

            JumpPokerFeature jpFeature = CasinoApp.instance.features.GetCached<JumpPokerFeature>("feature.UnifiedClient.JumpPoker");
            if (jpFeature == null)
            {
                Log.instance.Error("JumpPokerIdleCheck: Got a gameEvent={0}, but there is no loaded jump poker feature", name);
                return;
            }

            //Make sure we are in an active hand at this table
            if(!tableModel.table.isUserSeatWithAction) {
                return;
            }

            //A turn that timed out counts as idle.
            if(name == "PokerOnUserTimerEnded")
            {
                jpFeature.numTimesIdle++;
                IdleCheck();
            }
            else if(name == "PokerOnBetActionTaken")
            {
                //user is not idle, action taken
                jpFeature.numTimesIdle = 0;
            }
        }

        //Make sure we are connected to new sessions (for reconnection scenarios)
        private void OnNewActiveSession(SmartfoxSession oldSfxSession, SmartfoxSession newSfxSession)
        {
            PokerSession oldPokerGame = oldSfxSession as PokerSession;
            PokerSession newPokerGame = newSfxSession as PokerSession;

            // Move the JoinJump handler from the old session to the new one. Either session may be
            // null or lack a state machine.
            if (oldPokerGame != null && oldPokerGame.stateMachine != null)
            {
                oldPokerGame.stateMachine.globalEventHandler -= JoinedJump;
            }
            if (newPokerGame != null && newPokerGame.stateMachine != null)
            {
                newPokerGame.stateMachine.globalEventHandler += JoinedJump;
            }
        }
	}
}
