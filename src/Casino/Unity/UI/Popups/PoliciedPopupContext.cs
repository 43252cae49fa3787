using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class PoliciedPopupContext : PopupContext
	{
		public PopupPolicy[] policies;

		public override PopupContext.DisplayAction DecideDisplayAction(Popup popup)
		{
			// With no policies, or if every policy suggests Show, the result is Show.
			PopupContext.DisplayAction outAction = PopupContext.DisplayAction.Show;

			foreach (PopupPolicy policy in this.policies)
			{
				PopupContext.DisplayAction suggestedAction = policy.SuggestAction(popup);

				switch (suggestedAction)
				{
					// if discarding or storing (immediate effect) the popup, return the value
					case PopupContext.DisplayAction.Discard:
					case PopupContext.DisplayAction.Store:
					{
						// The first Discard or Store ends the loop. Later policies are not asked.
						return suggestedAction;
					}

					// if the action recommends to resolve by preference, save it
					case PopupContext.DisplayAction.Preference:
					{
						// A later Discard or Store from another policy still overrides Preference.
						outAction = suggestedAction;
						break;
					}

					// do nothing if show
				}
			}

			return outAction;
		}

		public override void OnPopupDisplayActionTaken(Popup popup, PopupContext.DisplayAction action)
		{
			// tell all the policies
			foreach (PopupPolicy policy in this.policies)
			{
				// Every policy is told, including those that suggested Show.
				policy.OnPopupDisplayActionTaken(popup, action);
			}
		}

		public override bool CanDisplayPopup(Popup popup)
		{
			foreach (PopupPolicy policy in this.policies)
			{
				// Any single policy can reject a popup.
				if (!policy.CanDisplayPopup(popup))
				{
					return false;
				}
			}
			return true;
		}
	}
}
