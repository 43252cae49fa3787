/*
 * Shows a button that opens the TrialPay offer wall only after the TrialPay feature loads and
 * reports the player eligible. Start hides the button and requests the feature; the callback
 * stores it, reveals the button and records a view counter. OnDestroy cancels any pending request.
 * A press inside the button records an "earn_chips" counter, then opens the offer wall if
 * eligible.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Features.TrialPay;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Payments {
	public class TrialPayButton : Wellezo.Casino.Unity.Behavior {
		public TrialPay trialPay = null;
		UIImageButton button = null;
		/// <summary>
		/// Starts as a no-op cancelable so that OnDestroy can call Cancel even if Start never ran.
		/// </summary>
		private ICancelable trialPayFeatureRequest = EmptyCancelable.Instance;

		public void Start() {
			button = GetComponent<UIImageButton>();
			AssertTrue(null != button, "No UIImageButton found", "TrialPay", "purchasing");

			// Stays hidden until the feature callback confirms eligibility.
			button.gameObject.SetActive(false);

			trialPayFeatureRequest = CasinoApp.instance.features.Request<TrialPay>(TrialPayCompletedLoading, false);
		}

		void OnDestroy() {
			trialPayFeatureRequest.Cancel();
		}

		public void TrialPayCompletedLoading(TrialPay trialPay) {
			this.trialPay = trialPay;

			AssertTrue(this.trialPay != null, "Returned feature was not TrialPay", "TrialPay", "feature", "purchasing");
			if (this.trialPay.eligible) {
				button.gameObject.SetActive(true);
				TrackTrialPayButtonView();
			}
		}

		private void TrackTrialPayButtonView() {

			bool noSessionDetails = false;

			string category = "purchases";
			string subcategory = null;

			string ztrackFeature = "store";
			string ztrackAction = null;

			string ztrackSubAction = "offer_wall";
			string ztrackItem = null;
			string ztrackStatus = "view";

			ztrackAction = Singleton<BuyPageStatTrackManager>.instance.GetZtrackPhylumName();

			// A null phylum name means there are no buy-page session details, so the view is
			// reported as a failed call instead of a counter.
			if (ztrackAction == null) {
				noSessionDetails = true;
			}

			if (noSessionDetails) {
				ZTrackPhpWrapper.FailedToMakeZTrackCall(category, subcategory, ztrackFeature, ztrackAction, ztrackSubAction, ztrackItem, ztrackStatus, null);
			} else {
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(category, subcategory, ztrackFeature, ztrackAction, ztrackSubAction, ztrackItem, ztrackStatus, null, null);
			}
		}

		public void OnPress(bool isDown) {
			if (this.PressInsideSelf (isDown)) {

				// zTrack
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter ("purchases",
					null,
					"store",
					Singleton<BuyPageStatTrackManager>.instance.GetZtrackPhylumName (),
					"offer_wall",
					null,
					"earn_chips",
					null,
					null);


				// Checked here because the press counter above is recorded whether or not the
				// feature has loaded.
				if (trialPay != null && trialPay.eligible) {
					trialPay.ShowOfferWallFromBuyPage();
				}
			}
		}
	}
}
