/*
 * Reports a macro view to the chat window tracker each time its object is enabled, so every
 * re-show of the macros view counts again.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class ChatMacroViewTracker : Behavior
	{
		public ChatWindowTracker windowTracker;

		private void Awake()
		{
			AssertTrue(windowTracker != null, "this.windowTracker was null", new string[] { "chat", "table" });
		}

		private void OnEnable()
		{
			windowTracker.MacrosShown();
		}
	}
}
