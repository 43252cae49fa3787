/*
 * A messaging popup that always reports itself as blocking. Its initialization and dismiss-action
 * hooks are empty. OnConfirmPressed records acceptance with RegisterPopupOnAccept and only then
 * dismisses.
 */
using Wellezo.Poker.UI.Messaging;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class ChipFraudWarningPopup : BaseMessagingPopup
	{
        #region Object Methodss
        public override bool IsBlocking()
        {
            return true;
        }

        protected override void OnInitializeFinished(CheckableDictionary data)
        {
            // Do nothing.
        }
        #endregion

		#region Event Methods
		protected override void OnDismissAction(GameObject button)
		{
		}

        public void OnConfirmPressed()
		{
            this.RegisterPopupOnAccept();
            Dismiss();
		}
        #endregion
	}
}
