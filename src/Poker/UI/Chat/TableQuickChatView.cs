/*
 * Popup body with a fixed set of macro buttons. SetTableQuickChatEvent fills them with the
 * TableQuickChat macros for one event, and pressing a button sends its text through SmartfoxChat
 * and records a quick_chat counter. Each button gets its own SendMacroCallback that carries its
 * index, so tracking can report which slot was pressed. The callbacks are kept so OnDestroy can
 * detach exactly the delegates it attached.
 */
namespace Wellezo.Poker.UI.Chat
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Chat;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Unity;
	using Wellezo.Poker.StatTracking;

	public class TableQuickChatView : Behavior
	{
		[SerializeField]
		private ChatMacro[] macroButtons;

		private SendMacroCallback[] callbacks;

		private TableQuickChat.Event evt;

		private void Start()
		{
			callbacks = new SendMacroCallback[this.macroButtons.Length];
			for (int i = 0, len = this.macroButtons.Length; i < len; i++)
			{
				// One callback object per button binds that button's slot index.
				SendMacroCallback callback = new SendMacroCallback(this, i);
				macroButtons[i].OnMacroSelected += callback.SendMacro;
				callbacks[i] = callback;
			}
		}

		private void OnDestroy()
		{
			for (int i = 0, len = this.macroButtons.Length; i < len; i++)
			{
				ChatMacro macro = macroButtons[i];
				if(macro != null)
				{
					// Removes the same callback instance that Start subscribed, so the delegate
					// matches.
					macro.OnMacroSelected -= callbacks[i].SendMacro;
				}
			}
		}

		public void SetTableQuickChatEvent(TableQuickChat.Event evt)
		{
			this.evt = evt;
			// The event is stored first so tracking reports it; the buttons are filled only if
			// TableQuickChat is cached.
			CasinoApp.instance.features.InvokeOnCached<TableQuickChat>(
				(TableQuickChat tableQuickChat) => {
					IList<string> macros = tableQuickChat.GetMacros(evt);
					for (int i = 0, len = this.macroButtons.Length; i < len; i++)
					{
						// Extra buttons are hidden and extra macros are ignored. For example, with
						// 3 buttons and 2 macros, the third button is hidden.
						if(i < macros.Count)
						{
							this.macroButtons[i].SetMacroText(macros[i]);
							this.macroButtons[i].gameObject.SetActive(true);
						}
						else
						{
							this.macroButtons[i].gameObject.SetActive(false);
						}
					}
				}
			);
		}

		private sealed class SendMacroCallback
		{
			private readonly int index;
			private readonly TableQuickChatView view;

			public SendMacroCallback(TableQuickChatView view, int index)
			{
				this.view = view;
				this.index = index;
			}

			public void SendMacro(string text)
			{
				CasinoApp.instance.features.InvokeOnCached<SmartfoxChat>(
					(SmartfoxChat chat) => {
						// The send happens only when SmartfoxChat is cached, but tracking below
						// runs either way.
						chat.SendMessage(new ChatMessage(text));
					}
				);

				this.TrackSend(text);
			}

			private void TrackSend(string text)
			{
				string gameMode = ZTrackUtil.CurrentGameMode();
				ZTrackTableDescription tableDesc = ZTrackUtil.CurrentTableDescription();

				// A missing game mode, table description or stakes value reports a failed call
				// instead of a counter; the fields are the same, with mode and stakes left null.
				bool didntGetZTrackParams = gameMode == null || tableDesc == null || tableDesc.value == null;
				if(didntGetZTrackParams)
				{
					ZTrackPhpWrapper.FailedToMakeZTrackCall("social", this.index.ToString(), "chat", null, null, "quick_chat", text, this.view.evt.ToString());
				}
				else
				{
					Singleton<ZTrackPhpWrapper>.instance.AppendCounter("social", this.index.ToString(), "chat", gameMode, tableDesc.value, "quick_chat", text, this.view.evt.ToString());
				}
			}
		}
	}
}
