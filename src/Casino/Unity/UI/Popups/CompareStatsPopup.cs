/*
 * A popup with no event payload: both display and dismiss return the shared empty argument
 * instances, and OnCancelClick is the public hook that dismisses it.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
    public class CompareStatsPopup : Popup
    {
        #region Popup Methods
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
        public void OnCancelClick()
        {
            this.Dismiss();
        }
        #endregion
    }
}
