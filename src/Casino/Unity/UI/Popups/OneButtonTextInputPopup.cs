/*
 * Defines a popup with a text field and one button that, on Start, asks the PopupManager to show
 * its next popup. Its dismissal result carries the button index (0 after confirm, otherwise -1)
 * together with the input's value.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// A generic game popup prefab.
    /// </summary>
    public class OneButtonTextInputPopup : Popup
    {
        public GameObject button;
        public UIInput textInput;
        private int buttonPressed = -1;

        public override void Start()
        {
            base.Start();
            Singleton<PopupManager>.instance.DisplayNextPopup();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // The input's value is read at dismissal, so typed text is reported even after a
            // cancel.
            return new PopupDismissedEventArgs(buttonPressed, button, textInput.value, textInput);
        }

        public void OnButtonClick()
        {
            buttonPressed = 0;
            Dismiss();
        }

        public void OnCancelClick()
        {
            Dismiss();
        }
    }
}
