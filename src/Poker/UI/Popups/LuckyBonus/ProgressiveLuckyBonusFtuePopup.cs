/*
 * Popup offering two choices: accepting opens ProgressiveLuckyBonusPopup through the popup manager
 * and closes this one, while cancelling only closes it. The display and dismiss hooks add nothing.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class ProgressiveLuckyBonusFtuePopup : Popup
    {

        public void ShowProgressiveLuckyBonusPopup()
        {
            PopupManager.instance.ShowPopup("ProgressiveLuckyBonusPopup");
            Dismiss();
        }

        public void OnCancel()
        {
            Dismiss();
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
