using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.UI.Popups;
using static Wellezo.Poker.UI.Screens.JumpCard;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Popup that explains how jump poker works to patrons who haven't seen it yet.
    /// </summary>
    public class JumpFtuePopup : TwoButtonPopup
    {
        public const string JumpFtuePopupName = "JumpFtuePopup";

        protected ExecuteAction playAction;

        /// <summary>
        /// <param name="playAction">Action to execute after the popup is dismissed positively, i.e. "I'm Down".</param>
        /// </summary>
        public void Initialize(ExecuteAction playAction)
        {
            // Each call adds the handlers again, so this should run only once per popup; OnDestroy
            // removes one set.
            leftButtonClicked += OnCancelDialogClick;
            rightButtonClicked += OnConfirmJumpPoker;
            cancelClicked += OnCancelDialogClick;

            this.playAction = playAction;
        }

        public override void OnDestroy()
        {
            leftButtonClicked -= OnCancelDialogClick;
            rightButtonClicked -= OnConfirmJumpPoker;
            cancelClicked -= OnCancelDialogClick;

            base.OnDestroy();
        }

        /// <summary>
        /// Closes the dialog
        /// </summary>
        public void OnCancelDialogClick()
        {
            Dismiss();
        }

        /// <summary>
        /// Closes the dialog
        /// </summary>
        public void OnConfirmJumpPoker()
        {
            // The flag is stored only on confirm, so after a cancel the intro can appear again.
            LocalStorage.instance.SetBoolForUser("jumpftue.shown", true);
            Dismiss();

            // playAction runs after Dismiss and may be null, in which case confirming only closes
            // the popup.
            if (playAction != null)
            {
                playAction();
            }
        }
    }
}
