/*
 * Base component holding a GUIStyle for a text box; Awake asserts that the style has been set.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class WinRTBaseTextBox : Behavior
	{
		public GUIStyle customBoxStyle;

		private void Awake()
		{
			AssertTrue(this.customBoxStyle != null, "WinRTBaseTextBox customBoxStyle is not set");
		}
	}
}
