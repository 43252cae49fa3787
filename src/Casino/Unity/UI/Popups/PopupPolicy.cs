using UnityEngine;


namespace Wellezo.Casino.Unity.UI.Popups
{
	/// <summary>
	/// Base for a rule the popup displayer checks before showing a popup. A subclass decides
	/// whether a popup may show now, suggests a DisplayAction when it may not, and is told which
	/// action was finally taken.
	/// </summary>
	public abstract class PopupPolicy : Behavior
	{
		/// <summary>
		/// Tests whether the popup can be displayed given this policy. If its not, then either SuggestAction needs
		/// to be used to get the proper action to invoke on the popup, or some other policy in the displayer
		/// should be checked.
		/// </summary>
		/// <param name="popup">The popup which is requesting to be displayed.</param>
		/// <returns>True if this policy allows the popup to be displayed.</returns>
		public abstract bool CanDisplayPopup( Popup popup );

		/// <summary>
		/// Returns the correct action for the popup who has been told it cannot be displayed by the policy.
		/// When Popup.SetPopupDisplayAction is called, this is usually the method whose result is supplied.
		/// </summary>
		/// <param name="popup">The popup which has been told it cannot be displayed.</param>
		/// <returns>The action returned from Popup.SetPopupDisplayAction.</returns>
		public abstract PopupContext.DisplayAction SuggestAction( Popup popup );

		/// <summary>
		/// A callback which is invoked when a popup has been told what action to take.
		/// </summary>
		/// <param name="popup">The popup which has been told what action to take.</param>
		/// <param name="action">The action the popup has been told to take.</param>
		public abstract void OnPopupDisplayActionTaken( Popup popup, PopupContext.DisplayAction action );
	}
}
