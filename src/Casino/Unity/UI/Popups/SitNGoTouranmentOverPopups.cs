/*
 * The SitNGo versions of the tournament-over banner and fullscreen popups follow the same pattern,
 * reporting views to SitNGoStatTracking.instance when displayed, returning empty event args to the
 * Popup base, and closing through Dismiss.
 */
using Wellezo.Poker.Features.SitNGo;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class SitNGoTournamentOverBannerPopup : Popup
	{
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			SitNGoStatTracking.instance.TrackKnockedOutBannerView();
			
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
	
	public class SitNGoTournamentOverFullscreenPopup : Popup
	{
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			SitNGoStatTracking.instance.TrackTournamentOverPopupView();
			
			return PopupDisplayedEventArgs.EmptyInstance;
		}
		
		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}
		
		public void DismissButtonClicked()
		{
			// The banner's DismissButtonClicked sends no tracking call, so only this fullscreen
			// popup reports a dismissal, before Dismiss runs.
			SitNGoStatTracking.instance.TrackTournamentOverPopupDismiss();
			
			this.Dismiss();
		}
	}
}
