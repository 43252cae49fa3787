/*
 * A tappable chat macro button: it shows one text in its label and, when pressed, raises
 * OnMacroSelected with that label text for whoever subscribed.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino.Unity;

	public class ChatMacro : Behavior
	{
		public UILabel macroLabel;

		public delegate void MacroSelectedHandler (string macroText);
		public event MacroSelectedHandler OnMacroSelected;

		public void Awake ()
		{
			AssertTrue (this.macroLabel != null, "this.macroLabel was null", new string [] { "chat", "table" });
		}

		public void SetMacroText (string macroText)
		{
			this.macroLabel.text = macroText;
		}

		void OnPress (bool isDown)
		{
			if (this.OnMacroSelected != null && this.PressInsideSelf (isDown))
			{
				// The label's current text is sent, so whatever SetMacroText last set is what
				// subscribers receive.
				this.OnMacroSelected (this.macroLabel.text);
			}
		}

		public void OnDestroy ()
		{
			// Drops every subscriber when the object goes away, so no handler outlives the button.
			this.OnMacroSelected = null;			
		}
	}
}
