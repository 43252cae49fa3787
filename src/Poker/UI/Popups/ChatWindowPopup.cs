/*
 * A chat window popup whose dismiss arguments tell whether it was closed through AutoDismiss. The
 * flag is set before Dismiss, and OnDismissed converts it with IntValue into the first argument,
 * passing null as the second.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class ChatWindowPopup : Popup
    {
        #region Object members
        private bool autoDismissed;
        #endregion

        #region Popup overrides
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return new PopupDismissedEventArgs(autoDismissed.IntValue(), null);
        }
        #endregion

        #region Object methods
        public void AutoDismiss()
        {
            // Must be set before Dismiss, so that OnDismissed reads true when it builds the
            // arguments.
            this.autoDismissed = true;
            Dismiss();
        }
        #endregion
    }
}
