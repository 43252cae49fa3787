/*
 * A popup whose name is exposed as the Name constant. It returns the shared empty arguments on
 * both display and dismiss. OnClose is the public hook that dismisses it, and no other state is
 * kept.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class ChipGiftsReceivedPopup : Popup
    {
        #region Defines
        public const string Name = "ChipGiftsReceived";
        #endregion

        #region Popup overrides
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }
        #endregion

        #region Object methods
        public void OnClose()
        {
            this.Dismiss();
        }
        #endregion
    }
}
