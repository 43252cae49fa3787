/*
 * A popup that a screen click dismisses and that returns empty displayed and dismissed event data.
 */
namespace Wellezo.Poker.UI.Popups
{
    using Wellezo.Casino.Unity.UI.Popups;

    using PopupManager = Wellezo.Casino.Unity.UI.Popups.PopupManager;

    public class InviteFriendsPopup : Popup
    {
        #region Unity Lifecycle Methods
        public override void Start()
        {
            this.dismissType = Popup.PopupDismissType.DismissOnScreenClick;

            base.Start();
            // Right after base start-up, the popup manager is told to display its next popup.
            PopupManager.instance.DisplayNextPopup();
        }
        #endregion

        #region BaseUIPopup Overridden Methods
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }
        #endregion
    }
}
