/*
 * A base class for slots states. It maps command keys to handler delegates and registers itself
 * with the base State as the event handler for each key. Execute, invoked for those events,
 * dispatches by key through HandleResponse. Derived states register their keys in their
 * constructors and use the shared error popup.
 */
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.Smartfox.State
{
	public abstract class SlotsState : Casino.StateMachine.State, IStateEventHandler
	{
		#region Constants

		private const string Name = "BaseSlotsState";
		
		#endregion

		#region Public Variables
		
		public override string name
		{
			get { return SlotsState.Name; }
		}

		/// <summary>
		/// Null if the parent machine is not a SlotsStateMachine.
		/// </summary>
		protected SlotsStateMachine stateMachine
		{
            get { return parentStateMachine as SlotsStateMachine; }
		}

		#endregion

		#region Private Variables
		
		/// <summary>
		/// Command key to handler. It is filled by AddSupportedCommand and read by HandleResponse.
		/// </summary>
		private Dictionary<string, SlotsStateResponseHandler> supportedCommands;

		#endregion
		
		#region Public Methods

		public SlotsState(SlotsStateMachine machine) : base(machine)
		{
            parentStateMachine = machine;
			supportedCommands = new Dictionary<string, SlotsStateResponseHandler>();
		}

		/// <summary>
		/// A null handler becomes the default one, which accepts the response and does nothing.
		/// Registering a key again replaces its handler, and AddEventHandler is called again.
		/// </summary>
		protected void AddSupportedCommand(string cmd, SlotsStateResponseHandler handler = null)
		{
			AddEventHandler(cmd, this);

			if (handler == null)
			{
				handler = DefaultResponseHandler;
			}
			
			this.supportedCommands[cmd] = handler;
		}

		/// <summary>
		/// eventData is converted with as, so non-packet data arrives as a null packet. The
		/// handler's result is discarded.
		/// </summary>
		public void Execute(Casino.StateMachine.State requestingState, string eventKey, object eventData)
		{
			this.HandleResponse(eventKey, eventData as ISmartFoxPacket);
		}
		
		/// <summary>
		/// An unregistered key logs an error and returns false.
		/// </summary>
		public bool HandleResponse(string commandKey, ISmartFoxPacket packet)
		{
			if (this.supportedCommands.ContainsKey(commandKey))
			{
				SlotsStateResponseHandler handler = this.supportedCommands[commandKey];
				return handler(commandKey, packet);
			}

			Singleton<Log>.instance.Error("Couldn't Handle " + commandKey);
			
			return false;
		}

		/// <summary>
		/// Shared by all states; returns true so the command is treated as handled.
		/// </summary>
		private static SlotsStateResponseHandler DefaultResponseHandler = delegate(string command, ISmartFoxPacket packet)
		{
			return true;
		};

		/// <summary>
		/// Every slots error popup uses the same prefab and the factory's default left button; the
		/// last argument is null.
		/// </summary>
		protected void ShowErrorPopup(string title, string body)
		{
			Singleton<PopupFactory>.instance.CreateOneButtonPopupFromPrefab(
				"Slots_HailCaesar_OneButtonPopup",
				title,
				body,
				Singleton<PopupFactory>.instance.LeftButtonDefault,
				null
			);
		}
		#endregion
	}
}
