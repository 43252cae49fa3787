/*
 * A state machine for the slots flow. It feeds every SmartFox response from the active session
 * into the current state as an event keyed by command name. BringOnline records the SlotsSession,
 * keeps only a weak reference to the SmartFox session, registers the global response handler and
 * resets to the selector state; Dispose removes that handler if the session is still alive. Events
 * the current state doesn't handle go to PokerRouter. Listeners subscribe separately to a game
 * event channel raised by FireEvent.
 */
using System;

using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

using Wellezo.Poker.Slots.Common.Smartfox;
using Wellezo.Poker.Slots.Common.Smartfox.State;

namespace Wellezo.Poker.Slots.Common.Smartfox
{
	public class SlotsStateMachine : StateMachine, IGameAbstractionLayer
	{
		#region Public Variables

		/// <summary>
		/// The SlotsSession whose Broadcast methods the states call.
		/// </summary>
		public SlotsSession session { get; private set; }

		public override string name
		{
			get { return "Slots"; }
		}
		
		#endregion
		
		#region Private Variables
		
		/// <summary>
		/// Held weakly so this machine does not keep the SmartFox session alive; it is read only in
		/// Dispose.
		/// </summary>
		private WeakReference smartfox;

		#endregion
		
		#region Public Methods

		/// <summary>
		/// The constructor already calls BringOnline, so constructing the machine requires an
		/// active session. SlotsSession calls BringOnline again after each login.
		/// </summary>
		public SlotsStateMachine(SlotsSession session)
		{
			BringOnline(session);
		}
		
		public void BringOnline(SlotsSession session)
		{
			this.session = session;
			
			this.smartfox = new WeakReference(Singleton<SmartfoxConnectionManager>.instance.activeSession, false);
			
			// Every call registers OnResponse once and resets the machine to SlotsSelectorState.
			Singleton<SmartfoxConnectionManager>.instance.activeSession.RemoveGlobalResponseHandler(OnResponse);
			Singleton<SmartfoxConnectionManager>.instance.activeSession.AddGlobalResponseHandler(OnResponse);

			RequestState(new SlotsSelectorState(this));
		}
		
		/// <summary>
		/// Once the session has been collected, Target is null, the type test fails and handler
		/// removal is skipped.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.smartfox != null
			&& this.smartfox.Target is SmartfoxSession)
			{
				SmartfoxSession sfSession = this.smartfox.Target as SmartfoxSession;
				sfSession.RemoveGlobalResponseHandler(OnResponse);
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The command key becomes the event key, so the keys a state passes to AddSupportedCommand
		/// must match the server's command names exactly.
		/// </summary>
		private void OnResponse(string commandKey, Casino.Platform.SmartFox.ISmartFoxPacket packet)
		{
			// Other responses are passed to shared framework states -- we pass those responsibility for those events up to them
			SendEvent(commandKey, packet);
		}

		#endregion

		#region IGameAbstractionLayer Implementation

		/// <summary>
		/// Forwards the event to PokerRouter when its singleton instance exists; otherwise the
		/// event is dropped.
		/// </summary>
		public override void NotifyUnhandledEvent(Casino.StateMachine.State requestingState, string eventKey, object eventData)
		{
			if (Singleton<PokerRouter>.instance != null)
			{
				Singleton<PokerRouter>.instance.UnhandledSfxEvent(requestingState, eventKey, eventData);
			}
		}

		/// <summary>
		/// Removing before adding means that subscribing the same listener twice still leaves one
		/// subscription.
		/// </summary>
		public void SubscribeToAllEvents(IEventListener listener)
		{
			this.gameEvent -= listener.OnGameEvent;
			this.gameEvent += listener.OnGameEvent;
		}

		public void FireEvent(string eventName, CheckableDictionary data)
		{
			if (this.gameEvent != null)
			{
				this.gameEvent(eventName, data);
			}
		}

		public void UnsubscribeFromAllEvents(IEventListener listener)
		{
			this.gameEvent -= listener.OnGameEvent;
		}

		/// <summary>
		/// A private event behind the subscribe, unsubscribe and fire methods.
		/// </summary>
		private event System.Action<string, CheckableDictionary> gameEvent;
		#endregion

	}
}
