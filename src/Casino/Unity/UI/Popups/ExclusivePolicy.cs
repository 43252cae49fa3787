/*
 * A popup policy that, while enabled, suggests showing only popups that carry the exclusive tag
 * and discarding all others. When disabled it shows every popup, and it never blocks display.
 */
namespace Wellezo.Casino.Unity.UI.Popups
{
	public class ExclusivePolicy : PopupPolicy
	{
		public bool isPolicyEnabled;

		public string exclusiveTag = "Notifications";

		public override bool CanDisplayPopup(Popup popup)
		{
			return true;
		}

		public override PopupContext.DisplayAction SuggestAction(Popup popup)
		{
			if (isPolicyEnabled && !ContainsTag(popup))
			{
				return PopupContext.DisplayAction.Discard;
			}
			return PopupContext.DisplayAction.Show;
		}

		public override void OnPopupDisplayActionTaken(Popup popup, PopupContext.DisplayAction action)
		{
		}

		private bool ContainsTag(Popup popup)
		{
			string[] array = popup.descriptorTags;
			foreach (string text in array)
			{
				// Tags must match exactly, including case.
				if (text == exclusiveTag)
				{
					return true;
				}
			}
			return false;
		}
	}
}
