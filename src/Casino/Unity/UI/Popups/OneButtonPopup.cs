/*
 * Defines a single-button popup whose dismissal result records which action closed it: 0 for the
 * button, -1 for cancel. Each click raises its event, if any handler is attached, before
 * dismissing.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Popup display with single button
    /// </summary>
    public class OneButtonPopup : Popup
    {
        public const int SingleButtonClicked = 0;

        public event ButtonClicked cancelClicked;
        public event ButtonClicked buttonClicked;

        public GameObject button;

        /// <summary>
        /// The value -2 remains if the popup is dismissed without either click method running.
        /// </summary>
        private int buttonPressed = -2;

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return new PopupDismissedEventArgs(buttonPressed, button);
        }

        public void OnButtonClick()
        {
            buttonPressed = SingleButtonClicked;

            if (buttonClicked != null)
            {
                buttonClicked();
            }

            Dismiss();
        }

        public void OnCancelClick()
        {
            buttonPressed = -1;

            if (cancelClicked != null)
            {
                cancelClicked();
            }

            Dismiss();
        }
    }
}
