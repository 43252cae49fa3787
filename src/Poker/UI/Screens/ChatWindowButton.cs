/*
 * Opens a chat popup through the poker router and keeps bounded caches of recent player and dealer
 * messages from the Smartfox chat feature, so that a newly opened window can replay them. Once the
 * chat and table features arrive, it listens for incoming messages and for table game events. Game
 * events close an open popup when the user must act or winners are shown, and reopen it later: as
 * an auto-pop after the user folds, or as an unhide once play moves on. The isPopupHiding flag
 * links the two halves, since it is set only when a game event dismisses the popup and cleared
 * when the popup is shown again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Chat;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Chat;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Chat;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.UI.Screens
{
	public class ChatWindowButton : Behavior, Casino.StateMachine.IEventListener
	{
		/// <summary>
		/// How the window should reopen after a game event: None leaves it closed, Unhide restores
		/// a popup that a game event dismissed, and AutoPop opens it after the user folds.
		/// </summary>
		enum ShowType
		{
			None,
			Unhide,
			AutoPop
		}
		
		private const string ChatWindowPrefabName = "ChatWindowPopup";
		
		public UnityEngine.GameObject windowAnchor;
		
		public SmartfoxChat sfxChat;

		private ChatWindowPopup windowPopup = null;

		/// <summary>
		/// Both queues are bounded by the Max constants below, with the oldest entries dropped
		/// first, and are handed to the windows when the popup is created.
		/// </summary>
		private Queue<PlayerChatMessage> playerChatCache;
		private Queue<string> dealerChatCache;
		private bool isPopupHiding = false;
		
		private const int MaxPlayerChatMessages = 30;
		private const int MaxDealerChatMessages = 30;
		
		Casino.Utility.ICancelable featuresFeatureRequest = EmptyCancelable.Instance;
		
		public void Start()
		{
			// When the UnifiedChat lever is missing or false, the object is destroyed and the rest
			// of Start never runs, so no router destination, feature request or cache is set up.
			if (!CasinoApp.instance.levers.Get<bool>("UnifiedChat", false))
			{
				Destroy(this.gameObject);
				return;
			}
			
			Casino.Singleton<PokerRouter>.instance.AddDestination(ChatWindowButton.ChatWindowPrefabName, ShowChatWindow);
			
			// The two requests are combined so that OnDestroy can cancel both with a single call;
			// their callbacks attach the message and game-event listeners.
			featuresFeatureRequest = Wellezo.Casino.Utility.CompositeCancelable.From(new ICancelable[]
			                                                                       {
				CasinoApp.instance.features.Request<SmartfoxChat>(SmartfoxChatReady, false),
				CasinoApp.instance.features.Request<PokerTableFeature>(PokerTableFeatureLoaded, false),
			});
			
			playerChatCache = new Queue<PlayerChatMessage>();
			dealerChatCache = new Queue<string>();
			
			// No callback is needed here; the request only makes the auto-pop feature available to
			// GetCached in GetShowType and ShowChatWindow.
			CasinoApp.instance.features.Request<ChatAutoPopFeature>(false);
		}

		void OnPress( bool isDown )
		{
			// A press toggles the popup. With no popup it goes through the router with null data,
			// so the window counts as opened by hand; otherwise the existing popup is dismissed.
			if (this.PressInsideSelf(isDown))
			{
				if (windowPopup == null)
				{
					Casino.Singleton<PokerRouter>.instance.RequestDestination(ChatWindowPrefabName, null);
				}
				else
				{
					windowPopup.Dismiss();
				}
			}
		}

		public void ShowChatWindow( string destination, System.Object data )
		{
			this.isPopupHiding = false;

			// The data is the boxed bool from ShowChatWindow(ShowType): true for AutoPop, false
			// for Unhide, and null from a button press, which reads as false.
			bool wasShownByAutoPop = data != null ? ((bool) data) : false;

			// if window popped up due to auto-pop, UI visibility toggle should
			// proceed as per the default
			if (wasShownByAutoPop)
			{
				Casino.Config.LocalStorage.instance.SetBoolForUser( "chatwindow.playerChatEnabled", true );
			}

			// The popup arrives in a callback. Storing windowPopup there lets messages that come
			// in later be forwarded straight to the open window, and the cached history is
			// replayed into it.
			Casino.Singleton<PopupFactory>.instance.CreatePopup(ChatWindowButton.ChatWindowPrefabName, (GameObject popupObject) =>
			{
				popupObject.transform.SetParentKeepLocalTransformation(windowAnchor.transform);
				popupObject.transform.localScale = Vector3.one;
				
				windowPopup = popupObject.GetComponent<ChatWindowPopup>();
				windowAnchor.SetActive(true);

				PlayerChatWindow playerChatWin = popupObject.GetComponent<PlayerChatWindow>();

				if (playerChatWin != null)
				{
					playerChatWin.wasShownByAutoPop = wasShownByAutoPop;
					playerChatWin.LoadCachedMessages(playerChatCache);
				}

				DealerChatWindow dealerChatWin = popupObject.GetComponent<DealerChatWindow>();

				if (dealerChatWin != null)
				{
					dealerChatWin.LoadCachedMessages(dealerChatCache);
				}
			}
			                                                             , false);
		}
		
		protected void PokerTableFeatureLoaded(PokerTableFeature tableFeature)
		{
			if (null == tableFeature || null == tableFeature.tableStateMachine)
			{
				Casino.Singleton<Log>.instance.Error("ChatWindowButton encountered invalid table feature instance, could not subscribe to game events");
				return;
			}
			
			// listen for game events
			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}

		protected void SmartfoxChatReady( SmartfoxChat sfxChat )
		{
			this.sfxChat = sfxChat;
			this.sfxChat.messageReceived += this.ChatMessageReceived;
			this.sfxChat.dealerMessageReceived += this.DealerMessageReceived;
		}

		public void ChatMessageReceived(MessageReceivedEventArgs eventArgs)
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			AssertTrue(null != tableFeature, "Failed to get loaded feature PokerTableFeature", "feature", "table", "chat");
			
			// Messages from muted players are dropped before caching, so they never appear even
			// after the window reopens; senders with no matching player are kept with a null name.
			PlayerData data = tableFeature.GetPlayerDataByChatId(eventArgs.senderId);
			
			if (data != null)
			{
				if (sfxChat.IsUserMuted(data.zid))
				{
					return;
				}

				AddPlayerChatMessage(new PlayerChatMessage(data.name, eventArgs.message));
			}
			else
			{
				AddPlayerChatMessage(new PlayerChatMessage(null, eventArgs.message));
			}
		}

		public void AddPlayerChatMessage(PlayerChatMessage message)
		{
			// Keep local cache of recently chatted messages, so that when the
			// chat window is opened, it can also display the most recent messages
			
			playerChatCache.Enqueue(message);
			
			// Each message is cached even while the window is open. For example, enqueueing a 31st
			// message makes the count 31, which is over 30, so the oldest one is removed.
			while (playerChatCache.Count > MaxPlayerChatMessages)
			{
				playerChatCache.Dequeue();
			}
			
			if (null != windowPopup)
			{
				PlayerChatWindow chatWin = windowPopup.gameObject.GetComponent<PlayerChatWindow>();
				if (null != chatWin) 
				{
					chatWin.AddChatMessage(message.name, message.message);
				}
			}
		}

		public void DealerMessageReceived(string message)
		{
			// Keep local cache of recently chatted messages, so that when the
			// chat window is opened, it can also display the most recent messages
			
			dealerChatCache.Enqueue(message);
			
			while (dealerChatCache.Count > MaxDealerChatMessages)
			{
				dealerChatCache.Dequeue();
			}
			
			if (null != windowPopup)
			{
				DealerChatWindow chatWin = windowPopup.gameObject.GetComponent<DealerChatWindow>();
				if (null != chatWin) 
				{
					chatWin.AddChatMessage(message);
				}
			}
		}

		void OnDestroy()
		{
			// The shared keyboard draft is cleared so that unsent text does not carry over to a
			// later chat button.
			ChatKeyboardController.keyboardCache = string.Empty;
			
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

			if (null != tableFeature && null != tableFeature.tableStateMachine)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}

			Casino.Singleton<PokerRouter>.instance.RemoveDestination( ChatWindowButton.ChatWindowPrefabName );
			
			featuresFeatureRequest.Cancel();
			
			if (null != sfxChat)
			{
				sfxChat.messageReceived -= this.ChatMessageReceived;	
				sfxChat.dealerMessageReceived -= this.DealerMessageReceived;
			}
			
			if (BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this.gameObject);
			}
		}
		
		private ShowType GetShowType(bool isAutoPopAllowed, bool isUnhideAllowed)
		{
			ShowType type = ShowType.None;
			
			ChatAutoPopFeature chatAutoPopFeature = CasinoApp.instance.features.GetCached<ChatAutoPopFeature>("ChatAutoPopFeature");
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			
			// AutoPop is checked first and needs every condition to hold. A fold passes
			// isUnhideAllowed as false, so it can only auto-pop, while the other events can only
			// unhide a popup that was hidden.
			if ((isAutoPopAllowed) && 
			    (null != chatAutoPopFeature) && (chatAutoPopFeature.IsAutoPopAllowed()) && 
			    (null != tableFeature) && (null != tableFeature.table) && (tableFeature.table.wasUserDealtInHand))
			{
				type = ShowType.AutoPop;
			}
			else if ((isUnhideAllowed) && (isPopupHiding))
			{
				type = ShowType.Unhide;
			}
			
			return type;
		}
		
		private void ShowChatWindow(ShowType showType)
		{
			bool isRequired = false;
			// The data stays a boxed false unless the case is AutoPop, so an unhidden window does
			// not count as auto-popped.
			System.Object data = false;
			
			switch (showType)
			{
			case ShowType.Unhide:
				isRequired = true;
				break;
				
			case ShowType.AutoPop:
				isRequired = true;
				data = true;
				ChatAutoPopFeature chatAutoPopFeature = CasinoApp.instance.features.GetCached<ChatAutoPopFeature>("ChatAutoPopFeature");
				if (null != chatAutoPopFeature)
				{
					chatAutoPopFeature.SetChatWasAutoPoppedFlag();
				}
				break;
				
			default:
				break;
			}
			
			if (isRequired)
			{
				Casino.Singleton<PokerRouter>.instance.RequestDestination(ChatWindowButton.ChatWindowPrefabName, data);
				// Clearing the flag stops later events from reopening the window again until
				// another game event dismisses it.
				isPopupHiding = false;
			}
		}
	

		#region Game Events

		/// <summary>
		/// This is a state machine event handler
		/// </summary>
		public void OnGameEvent(string name, CheckableDictionary data)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			
			switch (name)
			{
			case "PokerOnManualUserTurn":
			case "PokerOnDefaultWinner":
			case "PokerOnWinners":
				
				// The flag is set only when a popup was actually open, so events such as
				// PokerOnNewHand restore only windows the game itself closed.
				if (null != windowPopup)
				{
					windowPopup.Dismiss();
					isPopupHiding = true;
				}
				break;
				
			case "PokerOnUserFold":
				ShowChatWindow(GetShowType(true, false));
				break;
				
			case "PokerOnNewHand":
			case "PokerOnUserStand":
			case "PokerOnTurnChanged":
			case "PokerOnMakePot":
				ShowChatWindow(GetShowType(false, true));
				break;
				
			case "PokerRefreshTable":
				
				// A table refresh clears the draft and dismisses the popup but leaves it marked as
				// not hidden, so later events will not reopen it.
				ChatKeyboardController.keyboardCache = String.Empty;
				
				if (null != windowPopup)
				{
					windowPopup.Dismiss();
					isPopupHiding = false;
				}
				break;
			}
		}

		#endregion // Game Events
	}
}
