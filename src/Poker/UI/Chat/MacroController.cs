/*
 * Builds macro buttons from the SmartfoxChat macro list and routes a pressed macro into the player
 * chat, then dismisses the chat popup. LoadMacros waits for the chat service: while sfxChat is
 * null it subscribes itself to playerChatWindow.smartfoxReady and runs again when that event
 * fires. Each created ChatMacro is kept in a list so OnDestroy can detach SendMacroMessage from
 * it.
 */
namespace Wellezo.Poker.UI.Chat
{
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class MacroController : Behavior
	{
		public UITable macroGrid;

		public GameObject chatMacroPrefab;

		public PlayerChatWindow playerChatWindow;

		public Poker.UI.Popups.ChatWindowPopup chatWindowPopup;

		/// <summary>
		/// Set only after a full build, so later LoadMacros calls do not create a second set of
		/// buttons.
		/// </summary>
		private bool areMacrosLoaded;

		private List<ChatMacro> chatMacroButtons;

		public void Awake()
		{
			AssertTrue(this.macroGrid != null, "this.macroGrid was null", new string[] { "table", "chat" });
			AssertTrue(this.chatMacroPrefab != null, "this.chatMacroPrefab was null", new string[] { "table", "chat" });
			AssertTrue(this.playerChatWindow != null, "this.playerChatWindow was null", new string[] { "table", "chat" });
			AssertTrue(this.chatWindowPopup != null, "this.chatWindowPopup was null", new string[] { "table", "chat" });

			this.chatMacroButtons = new List<ChatMacro>();
		}

		public void OnDestroy()
		{
			// The list is built in Awake, so it can be null here only if Awake never ran.
			if (this.chatMacroButtons != null)
			{
				for (int i = 0; i < this.chatMacroButtons.Count; i++)
				{
					ChatMacro chatMacro = this.chatMacroButtons[i];
					if(chatMacro != null)
					{
						chatMacro.OnMacroSelected -= this.SendMacroMessage;
					}
				}
			}
		}

		public void SendMacroMessage(string message)
		{
			// If the chat service is not ready yet, the message is dropped, but the popup below is
			// still dismissed.
			if (this.playerChatWindow.sfxChat != null)
			{
				this.playerChatWindow.SendChatMessage(message, PlayerChatWindow.ChatMessageType.ChatMacro);
			}

			if (this.chatWindowPopup != null)
			{
				this.chatWindowPopup.Dismiss();
			}
		}

		public void LoadMacros()
		{
			// Unsubscribes first, so a call that arrives through smartfoxReady runs only once and
			// repeated waiting calls do not stack handlers. Removing a handler that was never
			// added does nothing.
			playerChatWindow.smartfoxReady -= this.LoadMacros;

			if(areMacrosLoaded)
			{
				return;
			}

			if(this.playerChatWindow.sfxChat == null)
			{
				// Retries once the player chat window receives the chat service.
				playerChatWindow.smartfoxReady += this.LoadMacros;
				return;
			}

			foreach(string text in this.playerChatWindow.sfxChat.chatMacros)
			{
				this.AddMacro(text);
			}

			// Asks the table to lay out the new children on its next update.
			this.macroGrid.repositionNow = true;
			areMacrosLoaded = true;
		}

		private void AddMacro(string text)
		{
			GameObject chatMacroObject = NGUITools.AddChild(this.macroGrid.gameObject, this.chatMacroPrefab);
			ChatMacro chatMacro = chatMacroObject.GetComponent<ChatMacro>();
			AssertTrue(chatMacro != null, "this.chatMacro was null", new [] {"chat", "table"});

			chatMacro.SetMacroText(text);
			chatMacro.OnMacroSelected += this.SendMacroMessage;
			this.chatMacroButtons.Add(chatMacro);
		}
	}
}
