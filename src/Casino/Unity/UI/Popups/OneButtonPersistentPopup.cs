/*
 * Blocking popup with one button that raises buttonClicked when OnButtonClick is called;
 * dismissing it reports -1 together with the button object.
 */
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Casino.Unity.UI.Popups
{
    using UnityEngine;

    /// <summary>
    /// Simple popup used for displaying text and a image.
    /// </summary>
    public class OneButtonPersistentPopup : Popup
    {
        public GameObject button;

        public event ButtonClicked buttonClicked;

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return new PopupDismissedEventArgs(-1, this.button);
        }

        public override bool IsBlocking()  {
            return true;
        }

        public void OnButtonClick()
        {
            // Subscribers are optional; with none, a click does nothing.
            if (buttonClicked != null)
            {
                buttonClicked();
            }
        }
    }
}
