/*
 * Shows a quick-chat popup near the end of a hand, with macros that match how the hand went for
 * the user. It requests three features. TableQuickChat supplies placement (side or bottom) and a
 * timeout, the poker table feature supplies the state machine whose every event reaches
 * OnGameEvent, and player preferences can switch the controller off. Each event passes the current
 * table model through a small state machine (start, folded, end) that decides when to create the
 * popup and with which event. If TableQuickChat fails to load, or either chat preference is off,
 * the component destroys itself, and OnDestroy unsubscribes and cancels pending requests.
 */
namespace Wellezo.Poker.UI.Chat
{
	using System;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Chat;
	using Wellezo.Casino.FeatureFramework;
	using Wellezo.Casino.StateMachine;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Features.PlayerPreferences;
	using Wellezo.Poker.Player;
	using Wellezo.Poker.Table;

	public class TableQuickChatController : Wellezo.Casino.Unity.Behavior, IEventListener
	{
		public event Action Displayed;
		public event Action Dismissed;

		[RequireField]
		public string sideQuickChatPopupPrefab = "SideQuickChatModal";

		[RequireField]
		public string bottomQuickChatPopupPrefab = "QuickChatModal";

		/// <summary>
		/// True only for a side popup with a positive timeout. Such a popup is left open by
		/// DismissQuickChatPopup and closed by the delayed call alone; bottom popups, or a timeout
		/// of 0, give false.
		/// </summary>
		private bool onlyDismissOnTimeout
		{
			get
			{
				return this.side && this.timeout > 0;
			}
		}

		/// <summary>
		/// Current hand state, replaced on every game event.
		/// </summary>
		private QuickChatState state;
		/// <summary>
		/// The latest popup created; it is dismissed before a replacement is made.
		/// </summary>
		private Popup tableQuickChatPopup;
		private ICancelable featureRequests = EmptyCancelable.Instance;
		private bool side;
		private long timeout;

		private void Start()
		{
			this.featureRequests = CompositeCancelable.From(
				CasinoApp.instance.features.Request<TableQuickChat>(this.OnTableQuickChatLoaded, this.OnTableQuickChatFailedToLoad),
				CasinoApp.instance.features.Request<PokerTableFeature>(this.OnPokerTableFeatureLoaded),
				CasinoApp.instance.features.Request<PlayerPreferencesFeature>(this.OnPlayerPreferencesLoaded)
			);

			// Every controller begins waiting in StartState.
			this.state = new StartState(this);
		}

		private void OnTableQuickChatLoaded(TableQuickChat quickChat)
		{
			this.side = quickChat.side;
			this.timeout = quickChat.timeout;
		}

		private void OnTableQuickChatFailedToLoad()
		{
			// Removes only this component, not its GameObject.
			Destroy(this);
		}

		private void OnPokerTableFeatureLoaded(PokerTableFeature pokerTableFeature)
		{
			if(pokerTableFeature == null || pokerTableFeature.tableStateMachine == null)
			{
				Singleton<Log>.instance.Error("TableQuickChatController encountered invalid table feature instance, could not subscribe to game events");
				return;
			}

			pokerTableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}

		private void OnPlayerPreferencesLoaded(PlayerPreferencesFeature playerPreferences)
		{
			// Either setting off is enough to shut quick chat down.
			if(!playerPreferences.GetTableQuickChatSetting() || !playerPreferences.GetChatBubbleSetting())
			{
				Destroy(this);
				return;
			}
		}

		private void OnDestroy()
		{
			CasinoFeatureRegistry registry = CasinoApp.instance.features;
			// Unsubscribes from the table state machine through the cached table feature.
			registry.InvokeOnCached<PokerTableFeature>(
				pokerTableFeature => {
					if(pokerTableFeature.tableStateMachine != null)
					{
						pokerTableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
					}
				}
			);

			featureRequests.Cancel();

			this.CancelInvokeByRequester();

			// Clears outside listeners so none is called after destruction.
			this.Displayed = null;
			this.Dismissed = null;
		}

		public void OnGameEvent(string eventName, CheckableDictionary data)
		{
			// The event name and data are ignored; every event re-evaluates the state from the
			// cached table model.
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
			this.state = this.state.DetermineState(tableFeature.table);
		}

		public void CreateQuickChatPopup(TableQuickChat.Event evt)
		{
			// Only one quick-chat popup stays up at a time.
			if(tableQuickChatPopup != null)
			{
				tableQuickChatPopup.Dismiss();
			}

			string prefabKey = (side) ? sideQuickChatPopupPrefab : bottomQuickChatPopupPrefab;
			// The callback receives the created popup object; the view gets the event first so it
			// can fill in the matching macros.
			Singleton<PopupFactory>.instance.CreatePopup(prefabKey,
				(GameObject go) =>
				{
					TableQuickChatView view = go.GetComponent<TableQuickChatView>();
					if(view != null) {
						view.SetTableQuickChatEvent(evt);
					}

					Popup popup = go.GetComponent<Popup>();
					tableQuickChatPopup = popup;

					// The timer holds the popup itself and dismisses it only if it still exists
					// when the delay ends.
					if(onlyDismissOnTimeout)
					{
						this.InvokeAfterDelay(this.timeout, () => {
							if(popup != null)
							{
								popup.Dismiss();
							}
						});
					}

					if(popup != null)
					{
						// Forwards the popup's dismissed and displayed events to the controller's
						// own Dismissed and Displayed events.
						popup.dismissed += (Popup sender, PopupDismissedEventArgs e) =>
						{
							if(Dismissed != null)
							{
								Dismissed();
							}
						};

						popup.displayed += (Popup sender, PopupDisplayedEventArgs e) =>
						{
							if(Displayed != null)
							{
								Displayed();
							}
						};
					}

				}
			);
		}

		private void DismissQuickChatPopup()
		{
			// Does nothing for side popups closed by timeout, and nothing when no popup exists.
			if(!onlyDismissOnTimeout && tableQuickChatPopup != null)
			{
				tableQuickChatPopup.Dismiss();
			}
		}

		/// <summary>
		/// Base of the hand states. DetermineState applies the shared gate and dismiss rules, then
		/// hands the model to the subclass's DetermineNextState.
		/// </summary>
		private abstract class QuickChatState
		{
			// When the StartState is evaluated, if previousHandNumber and model.handNumber match, then the quick chat
			// popup is displayed. This is a hack to get around the fact that a player doesn't get an updated gamestate
			// message when he is the one to end a hand.
			private static long previousHandNumber = -1;

			protected TableQuickChatController controller { get; private set; }

			public QuickChatState(TableQuickChatController controller)
			{
				this.controller = controller;
			}

			/// <summary>
			/// Worked trace: previousHandNumber starts at -1. The first event of hand 42 fails the
			/// gate (-1 is not 42), records 42, dismisses any popup and returns a fresh StartState.
			/// Later events of hand 42 pass the gate and reach DetermineNextState. Jump tables and
			/// a missing model or config never pass. The number is static, so every controller
			/// shares it.
			/// </summary>
			public QuickChatState DetermineState(PokerTableModel model)
			{
				bool enableQuickChatPopup = this.ShouldEnableQuickChatPopup(model);
				if(!enableQuickChatPopup)
				{
					if(model != null)
					{
						previousHandNumber = model.handNumber;
					}

					controller.DismissQuickChatPopup();

					return new StartState(controller);
				}

				// Whenever the user's seat has the action, an open popup is dismissed, unless it
				// closes only on timeout.
				if(model.isUserSeatWithAction)
				{
					controller.DismissQuickChatPopup();
				}

				return this.DetermineNextState(model);
			}

			protected abstract QuickChatState DetermineNextState(PokerTableModel model);

			private bool ShouldEnableQuickChatPopup(PokerTableModel model)
			{
				return model != null && previousHandNumber == model.handNumber && model.config != null && model.config.gameType != TableConfiguration.GameType.Jump;
			}
		}

		private class StartState : QuickChatState
		{
			public StartState(TableQuickChatController controller) : base(controller)
			{
			}

			/// <summary>
			/// A fold moves to FoldedState. A default winner who is the user shows WinByFold. A
			/// user still in a hand with a winner list shows WinShowdown if any winner's seat is
			/// the user's, and LoseShowdown otherwise. In every other case the state stays.
			/// </summary>
			protected override QuickChatState DetermineNextState(PokerTableModel model)
			{
				if(model == null)
				{
					return this;
				}

				if(model.hasUserFolded)
				{
					return new FoldedState(controller);
				}

				if(model.defaultWinner != null && model.defaultWinner.IsUser())
				{
					controller.CreateQuickChatPopup(TableQuickChat.Event.WinByFold);
					return new EndState(controller);
				}

				PlayerData player = model.UserPlayer;
				if(model.winnerList != null && model.isUserInHand && player != null)
				{
					foreach (PokerWinner winner in model.winnerList)
					{
						if(winner.seatNumber == player.seatNumber)
						{
							controller.CreateQuickChatPopup(TableQuickChat.Event.WinShowdown);
							return new EndState(controller);
						}
					}

					controller.CreateQuickChatPopup(TableQuickChat.Event.LoseShowdown);
					return new EndState(controller);
				}

				return this;
			}
		}

		private sealed class FoldedState : QuickChatState
		{
			/// <summary>
			/// Keeps its default enum value unless another seat takes the action after the fold.
			/// </summary>
			private TableQuickChat.Event evt;

			public FoldedState(TableQuickChatController controller) : base(controller)
			{
			}

			protected override QuickChatState DetermineNextState(PokerTableModel model)
			{
				if(model == null || model.UserPlayer == null)
				{
					// Losing the model or the user's player returns to waiting in StartState.
					return new StartState(controller);
				}

				// A seatWithAction of -1 means no seat has the action, so it does not count as
				// play going on.
				if(model.seatWithAction != -1 && model.seatWithAction != model.UserPlayer.seatNumber)
				{
					this.evt = TableQuickChat.Event.FoldHandDoesNotEnd;
				}

				// Any winner information means the hand has ended, so the popup appears with the
				// chosen event.
				if(model.defaultWinner != null || model.winnerList != null)
				{
					controller.CreateQuickChatPopup(this.evt);
					return new EndState(controller);
				}

				return this;
			}
		}

		private sealed class EndState : QuickChatState
		{
			public EndState(TableQuickChatController controller) : base(controller)
			{
			}

			/// <summary>
			/// Stays put; only the gate in DetermineState, failing on a new hand number, returns a
			/// fresh StartState.
			/// </summary>
			protected override QuickChatState DetermineNextState(PokerTableModel model)
			{
				return this;
			}
		}
	}
}
