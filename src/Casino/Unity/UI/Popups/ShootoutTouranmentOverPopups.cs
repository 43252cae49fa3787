/*
 * Two popups for the end of a Shootout tournament, a banner and a fullscreen one, each report a
 * view to ShootoutStatTracking.instance when displayed, hand empty event args back to the Popup
 * base on display and dismissal, and close themselves through Dismiss.
 */
using Wellezo.Poker.Features.Shootout;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class ShootoutTournamentOverBannerPopup : Popup
	{
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			ShootoutStatTracking.instance.TrackKnockedOutBannerView();
			
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}
		
		public void DismissButtonClicked()
		{
			this.Dismiss();
		}
	}


	public class ShootoutTournamentOverFullscreenPopup : Popup
	{
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			ShootoutStatTracking.instance.TrackTournamentOverPopupView();
			
			return PopupDisplayedEventArgs.EmptyInstance;
		}
		
		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}
		
		public void DismissButtonClicked()
		{
			// Only the fullscreen popup reports its dismissal, and it does so before Dismiss is
			// called.
			ShootoutStatTracking.instance.TrackTournamentOverPopupDismiss();
			
			this.Dismiss();
		}
	}
}
