/*
 * After any popup has been shown, suggests Preference instead of Show for each popup carrying
 * limitTag among its descriptor tags. popupShown is never reset here, so this lasts for the
 * component's lifetime.
 */
namespace Wellezo.Casino.Unity.UI.Popups
{
    using System;
    using Wellezo.Casino.Unity.UI.Popups;
    using Wellezo.Poker.Unity.Profile;

    public class TimidPolicy : PopupPolicy
    {
        public string limitTag = "Timid";
        private bool popupShown;

        public override bool CanDisplayPopup(Popup popup)
        {
            return true;
        }

        public override void OnPopupDisplayActionTaken(Popup popup, PopupContext.DisplayAction action)
        {
            if(action == PopupContext.DisplayAction.Show)
            {
                this.popupShown = true;
            }
        }

        public override PopupContext.DisplayAction SuggestAction(Popup popup)
        {
            // The first popup shown is not limited even if tagged, since popupShown becomes true
            // only after its Show action.
            if(this.popupShown && this.ContainsTag(popup))
            {
                return PopupContext.DisplayAction.Preference;
            }
            return PopupContext.DisplayAction.Show;
        }

        private bool ContainsTag(Popup popup)
        {
            foreach(string tag in popup.descriptorTags)
            {
                if(tag.Equals(this.limitTag))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
