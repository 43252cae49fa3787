/*
 * Player chat log that can also send. Start requests the SmartfoxChat feature; when it arrives,
 * SmartfoxChatReady stores it in sfxChat and raises smartfoxReady, which MacroController waits on.
 * SendChatMessage sends a public message through it and raises chatSent with the caller's message
 * type. Incoming rows drop empty messages, fill a missing name with the localized default
 * username, and hide the window-closing label before the first row.
 */
namespace Wellezo.Poker.UI.Chat
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Chat;
	using Wellezo.Casino.Utility;

	public class PlayerChatWindow : ChatWindow
	{
		public enum ChatMessageType
		{
			CustomMessage,
			ChatMacro
		}

		public delegate void ChatSentHandler (string ChatMessage, ChatMessageType messageType);

		public event ChatSentHandler chatSent;

		public event Action smartfoxReady;

		public bool wasShownByAutoPop = false;

		[SerializeField]
		private string defaultUsername;

		[SerializeField]
		private UILabel windowClosingLabel;

		/// <summary>
		/// Starts as the empty cancelable, so OnDestroy can cancel even when Start never ran.
		/// </summary>
		private ICancelable smartfoxChatFeatureRequest = EmptyCancelable.Instance;

		private void Start()
		{
			this.smartfoxChatFeatureRequest = CasinoApp.instance.features.Request<SmartfoxChat>(this.SmartfoxChatReady);
		}

		private void OnDestroy()
		{
			this.smartfoxChatFeatureRequest.Cancel();
		}

		public override void AddChatMessage(string name, string message)
		{
			// Unlike the base class, a name without a message is dropped.
			if(string.IsNullOrEmpty(message))
			{
				return;
			}

			if(string.IsNullOrEmpty(name))
			{
				name = this.defaultUsername.ZLocalize();
			}

			// The message count is 0 only before the first row is added, so the label is hidden
			// once, just as the first message appears.
			if(this.numberOfChatMessages == 0 && this.windowClosingLabel != null && this.windowClosingLabel.gameObject != null)
			{
				this.windowClosingLabel.gameObject.SetActive(false);
			}

			base.AddChatMessage(name, message);
		}

		public void LoadCachedMessages(Queue<PlayerChatMessage> chatCache)
		{
			if(chatCache != null)
			{
				foreach (var chat in chatCache)
				{
					this.AddChatMessage(chat.name, chat.message);
				}
			}
			// After the replay, an auto-popped window appends a localized dealer prompt, but only
			// when both localized strings are non-empty.
			if (this.wasShownByAutoPop)
			{
				string autoChatDealerName = "chatPrompt.dealer".ZLocalize();
				string autoChatText = "chatPrompt.message".ZLocalize();

				if (string.IsNullOrEmpty(autoChatDealerName) == false && string.IsNullOrEmpty(autoChatText) == false)
				{
					AddChatMessage(autoChatDealerName, autoChatText);
				}
			}
		}

		public void SmartfoxChatReady(SmartfoxChat sfxChat)
		{
			this.sfxChat = sfxChat;
			if (this.smartfoxReady != null)
			{
				this.smartfoxReady();
			}
		}

		public void SendChatMessage(string inputMessage, ChatMessageType messageType)
		{
			// Until sfxChat arrives, sends are dropped and chatSent does not fire.
			if (this.sfxChat != null)
			{
				ChatMessage chatMessage = new ChatMessage((ChatMessage.MessageType.Public)
					, inputMessage);
				this.sfxChat.SendMessage(chatMessage);

				if (this.chatSent != null)
				{
					chatSent(inputMessage, messageType);
				}
			}
		}
	}
}
