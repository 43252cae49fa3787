/*
 * A popup policy that never blocks display. It suggests showing a popup only when the popup's name
 * appears in a string array read from the app levers under a configured key, and suggests
 * discarding it otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class AllowedPopupPolicy : PopupPolicy
	{
		[SerializeField]
		private string allowedPopupsLeverKey;

		public override bool CanDisplayPopup(Popup popup)
		{
			return true;
		}

		public override PopupContext.DisplayAction SuggestAction(Popup popup)
		{
			if (IsPopupAllowed(popup))
			{
				return PopupContext.DisplayAction.Show;
			}
			return PopupContext.DisplayAction.Discard;
		}

		public override void OnPopupDisplayActionTaken(Popup popup, PopupContext.DisplayAction action)
		{
		}

		private bool IsPopupAllowed(Popup popup)
		{
			if (string.IsNullOrEmpty(allowedPopupsLeverKey))
			{
				return false;
			}
			// For example, a lever value of ["Shop", "Bonus"] shows "Shop" and discards "Promo".
			// An empty key or a missing lever discards every popup.
			string[] parameterValue = CasinoApp.instance.levers.Get(allowedPopupsLeverKey, (string[])null);
			if (parameterValue == null)
			{
				return false;
			}
			List<string> list = new List<string>(parameterValue);
			return list.Contains(popup.popupName);
		}
	}
}
