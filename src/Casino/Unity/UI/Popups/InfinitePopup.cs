/*
 * Defines a blocking popup with no display or dismissal data that, as soon as it starts, asks the
 * PopupManager to show its next popup.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
    public class InfinitePopup : Popup
    {
        public override void Start()
        {
            base.Start();
            Singleton<PopupManager>.instance.DisplayNextPopup();
        }

        public override bool IsBlocking ()
        {
            return true;
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }
    }
}
