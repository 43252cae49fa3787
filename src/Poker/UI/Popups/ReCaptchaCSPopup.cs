/*
 * Drives a blocking reCAPTCHA support popup with two alternative views: a contact form with an
 * email field and submit button, and a status view shown once support has been contacted. Callers
 * pick the view with ShowContactCSContent or ShowCSStatusContent and subscribe to
 * OnSubmitButtonPressed and OnEmailSubmitted, which OnButtonPressed and OnEmailInputSubmitted
 * raise.
 */
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Popups
{
	/// <summary>
	/// This popup asks the user if they would like to email a CS representative.
	/// </summary>
	public class ReCaptchaCSPopup : Popup
	{
		public delegate void SubmitButtonPressed();

		public delegate void EmailSubmitted(string email);

		[UnityEngine.SerializeField]
		[Casino.RequireField]
		private UnityEngine.GameObject hasContactedCSPopupContent;

		[UnityEngine.SerializeField]
		[Casino.RequireField]
		private UnityEngine.GameObject contactCSPopupContent;

		[UnityEngine.SerializeField]
		[Casino.RequireField]
		private UIInput emailInputField;

		[UnityEngine.SerializeField]
		[Casino.RequireField]
		private UIButton submitButton;

		/// <summary>
		/// Both events stay null until something subscribes, so the raising methods check for null
		/// before invoking.
		/// </summary>
		public event SubmitButtonPressed OnSubmitButtonPressed;

		public event EmailSubmitted OnEmailSubmitted;

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}
		
		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}

		public override void BackButtonPressed()
		{
				
		}

		public override bool IsBlocking()
		{
			return true;
		}
		
		public void OnButtonPressed()
		{
			if (this.OnSubmitButtonPressed != null)
			{
				this.OnSubmitButtonPressed();
			}
			
			// The click is tracked after the handlers run, even when no handler is subscribed.
			TrackInteraction(ZTrackConst.Phylum.cs.ToString(), ZTrackConst.Genus.click.ToString());
		}
		
		public void OnEmailInputSubmitted()
		{
			if (this.OnEmailSubmitted != null)
			{
				// Passes whatever text the field holds right now, unchanged.
				this.OnEmailSubmitted(this.emailInputField.value);
			}
		}
		
		public void ShowContactCSContent(string userEmail)
		{
			this.contactCSPopupContent.SetActive(true);
			this.hasContactedCSPopupContent.SetActive(false);
			// The button starts disabled each time the form is shown, and only a non-empty
			// prefilled email enables it. For example, null or "" leaves it disabled.
			DisableSubmitButton();
			
			//Autofill the email if it exists
			if (!string.IsNullOrEmpty(userEmail))
			{
				this.emailInputField.value = userEmail;
				EnableSubmitButton();
			}
			
			TrackInteraction(ZTrackConst.Phylum.cs.ToString(), ZTrackConst.Genus.view.ToString());
		}
		
		public void ShowCSStatusContent()
		{
			this.contactCSPopupContent.SetActive(false);
			this.hasContactedCSPopupContent.SetActive(true);
			
			TrackInteraction(ZTrackConst.Phylum.cs_status.ToString(), ZTrackConst.Genus.view.ToString());
		}
		
		public void EnableSubmitButton()
		{
			this.submitButton.isEnabled = true;
		}
		
		public void DisableSubmitButton()
		{
			this.submitButton.isEnabled = false;
		}
		
		/// <summary>
		/// Every report shares the player counter, recaptcha kingdom and popup class. Only phylum
		/// and genus vary: cs with click or view, and cs_status with view.
		/// </summary>
		private void TrackInteraction(string phylum, string genus)
		{
			var report = new ZTrackReport();
			report.CounterStrict(ZTrackConst.Counter.player.ToString())
			      .KingdomStrict(ZTrackConst.Kingdom.recaptcha.ToString())
			      .PhylumStrict(phylum)
			      .ClassStrict(ZTrackConst.Class.popup.ToString())
			      .GenusStrict(genus)
			      .Report();
		}
	}
}
