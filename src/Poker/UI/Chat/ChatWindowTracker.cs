/*
 * Sends chat-window usage counters. Each tab click, keyboard or macro view, message send and popup
 * close becomes one AppendCounter call under "social" and "chat", tagged with the game mode, the
 * table stakes and whether the window was auto-popped. Popup, keyboard and send handlers are
 * attached in Start and detached in OnDestroy, and ChatMacroViewTracker calls MacrosShown whenever
 * the macros view is enabled.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.StatTracking;
	using Wellezo.Poker.UI.Popups;

	public class ChatWindowTracker : Behavior
	{
		public ChatWindowPopup popup;

		public GameObject playerChatObject;

		public GameObject macrosViewObject;

		public ChatKeyboardController keyboardController;

		public PlayerChatWindow playerChatWindow;

		public MacroController chatMacroController;

		private void Awake()
		{
			AssertTrue(this.popup != null, "this.popup was null", new string[] { "chat", "table", "popup" });
			AssertTrue(this.playerChatObject != null, "this.playerChatObject was null", new string[] { "chat", "table" });
			AssertTrue(this.keyboardController != null, "this.keyboardController was null", new string[] { "chat", "table" });
			AssertTrue(this.playerChatWindow != null, "this.playerChatWindow was null", new string[] { "chat", "table" });
			AssertTrue(this.chatMacroController != null, "this.chatMacroController was null", new string[] { "chat", "table" });
		}

		private void Start()
		{
			this.popup.dismissed += this.PopupDismissed;
			this.keyboardController.keyboardShown += this.KeyboardShown;
			this.playerChatWindow.chatSent += this.ChatSent;

			// The opening view counter reports whichever tab is showing at Start: "player" if the
			// player chat object is active in the hierarchy, otherwise "game_action".
			string opType = this.playerChatObject.activeInHierarchy ? "player" : "game_action";
			this.TrackAction(opType, "chat_view");
		}

		private void OnDestroy()
		{
			this.popup.dismissed -= this.PopupDismissed;
			this.keyboardController.keyboardShown -= this.KeyboardShown;
			this.playerChatWindow.chatSent -= this.ChatSent;
		}

		private void PopupDismissed(Popup sender, PopupDismissedEventArgs eventArgs)
		{
			// A true BoolValue of the clicked button marks the close as "auto_close"; otherwise it
			// is a plain "close".
			bool autoClose = eventArgs.buttonClicked.BoolValue();
			string opType = "game_action";
			// Checks run in priority order: an open keyboard beats the macros view, which beats
			// the player tab, and "game_action" is left when none applies. With both the keyboard
			// open and the macros view active, the close counts as "custom_chat".
			if(this.keyboardController.activeKeyboard != null)
			{
				opType = "custom_chat";
			}
			else if(this.macrosViewObject.activeInHierarchy)
			{
				opType = "chat_macro";
			}
			else if(this.playerChatObject.activeInHierarchy)
			{
				opType = "player";
			}
			this.TrackAction(opType, autoClose ? "auto_close" : "close");
		}

		public void OnPlayerChatClick()
		{
			this.TrackAction("player", "tab_click");
		}

		public void OnGameActionClick()
		{
			this.TrackAction("game_action", "tab_click");
		}

		public void OnKeyboardClick()
		{
			this.TrackAction("custom_chat", "text_click");
		}

		public void OnMacroClick()
		{
			this.TrackAction("chat_macro", "text_click");
		}

		private void KeyboardShown()
		{
			this.TrackAction("custom_chat", "text_view");
		}

		public void MacrosShown()
		{
			this.TrackAction("chat_macro", "text_view");
		}

		private void ChatSent(string message, PlayerChatWindow.ChatMessageType messageType)
		{
			// Any type other than CustomMessage counts as a macro send.
			if(messageType == PlayerChatWindow.ChatMessageType.CustomMessage)
			{
				this.TrackAction("custom_chat", "send");
			}
			else
			{
				this.TrackAction("chat_macro", "send");
			}
		}

		private string GetStakes()
		{
			ZTrackTableDescription desc = ZTrackUtil.CurrentTableDescription();
			// Stakes are null when there is no current table description.
			return desc != null ? desc.value : null;
		}

		private void TrackAction(string family, string genus)
		{
			string gameMode = ZTrackUtil.CurrentGameMode();
			string stakes = this.GetStakes();
			bool wasAutoPopup = this.playerChatWindow.wasShownByAutoPop;
			// The last argument is "auto" only when the player chat window was shown by
			// auto-popup, and null otherwise.
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("social", null, "chat", gameMode, stakes, family, genus, (wasAutoPopup ? "auto" : null));
		}
	}
}
