/*
 * Gives each popup named in popupNames a priority by its position, with index 0 the highest. A
 * listed popup is refused while a listed popup of equal or higher priority is still displaying.
 * Unlisted popups are always allowed and never tracked.
 */
namespace Wellezo.Casino.Unity.UI.Popups
{
    using System;
    using Wellezo.Casino.Unity.UI.Popups;
    using UnityEngine;

    public sealed class PriorityPolicy : PopupPolicy
    {
        [SerializeField]
        private string[] popupNames;
        private int displayingPopupPriority = -1;
        private Popup displayingPopup;

        public override bool CanDisplayPopup(Popup popup)
        {
            int priority = Array.IndexOf(this.popupNames, popup.popupName);
            if (priority > -1)
            {
                // With popupNames A, B, C and B displaying, A (0) is allowed, while C (2) and
                // another B (1) are refused until B stops displaying.
                if (this.displayingPopupPriority == -1 || priority < this.displayingPopupPriority ||
                    this.displayingPopup == null || !this.displayingPopup.isDisplaying)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        public override void OnPopupDisplayActionTaken(Popup popup, PopupContext.DisplayAction action)
        {
            if (action == PopupContext.DisplayAction.Show)
            {
                int priority = Array.IndexOf(this.popupNames, popup.popupName);
                if (priority > -1)
                {
                    this.displayingPopupPriority = priority;
                    this.displayingPopup = popup;
                }
            }
        }

        public override PopupContext.DisplayAction SuggestAction(Popup popup)
        {
            return PopupContext.DisplayAction.Show;
        }
    }
}
