using UnityEngine;
using System;

namespace Wellezo.Casino.Unity.UI.Popups
{
	/// <summary>
	/// Limits the number of popups shown to the user to no more than X in one session
	/// This is used mainly for notifications (hence the default tags).
	/// </summary>
	public class LimitingPolicy : PopupPolicy
	{		
		public string limitTag = "Notifications";
		public int maxNumberOfPopups = 5;

		/// <summary>
		/// Counted per policy instance. Only Show actions on tagged popups add to it.
		/// </summary>
		private int numberOfPopups = 0;

		public LimitingPolicy() : base()
		{
		}

		public override bool CanDisplayPopup(Popup popup)
		{
			// This policy never rejects at enqueue time. It only acts through SuggestAction.
			return true;
		}

		public override PopupContext.DisplayAction SuggestAction(Popup popup)
		{
			// reached max num popups and popup includes limit tag, so defer to the popup's preference
			if (this.numberOfPopups >= this.maxNumberOfPopups && this.ContainsTag(popup))
			{
				// With the default of 5, the sixth tagged popup to come up is resolved by its
				// store preference.
				return PopupContext.DisplayAction.Preference;
			}
			// no final suggestion, let another policy decide
			return PopupContext.DisplayAction.Show;
		}

		public override void OnPopupDisplayActionTaken(Popup popup, PopupContext.DisplayAction action)
		{
			if (action == PopupContext.DisplayAction.Show && this.ContainsTag(popup))
			{
				this.numberOfPopups++;
			}
		}

		private bool ContainsTag(Popup popup)
		{
			foreach (string tag in popup.descriptorTags)
			{
				if (tag.Equals(this.limitTag))
				{
					return true;
				}
			}

			return false;
		}
	}
}
