/*
 * Hosts the loyalty hub popup. It sets its localized title on start and reports open and close
 * events. It dismisses itself on the close button or as soon as any purchase starts. The static
 * TrackPopupAction is the shared reporting path the tab components also call. It tags each report
 * with the user's current tier index and points when the loyalty feature is cached. The purchase
 * handler is added in Start and removed in OnDestroy, so the two must stay paired.
 */
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
	public class LoyaltyHubPopup : Popup
	{ 
		/// <summary>
		/// Tab names are sent as tracking text via ToString, so renaming a member changes the
		/// reported value.
		/// </summary>
		public enum Tabs
		{
			status,
			benefits,
			faq
		}

		private const string TitleKey = "loyalty.hub.title";

		/// <summary>
		/// Set by whoever opens the popup; passed as the genus of the open and close reports.
		/// </summary>
		[HideInInspector]
		public string source = string.Empty;

		[SerializeField]
		[RequireField]
		private UILabel hubTitleLabel;

		public override void Start()
		{
			hubTitleLabel.text = TitleKey.ZLocalize();

			Singleton<PurchaseManager>.instance.purchaseStarted += HandlePurchaseStarted;

			base.Start();
		}

		public override void OnDestroy()
		{
			Singleton<PurchaseManager>.instance.purchaseStarted -= HandlePurchaseStarted;

			base.OnDestroy();
		}

		public void OnCloseClick()
		{
			Dismiss();
		}

		private void HandlePurchaseStarted(PurchaseableItem item)
		{
			Dismiss();
		}

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			TrackView();
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		protected override PopupDismissedEventArgs OnDismissed()
		{
			TrackClose();
			return new PopupDismissedEventArgs();
		}

		private void TrackView()
		{
			TrackPopupAction(ZTrackConst.Phylum.open.ToString(), source);
		}

		private void TrackClose()
		{
			TrackPopupAction(ZTrackConst.Phylum.close.ToString(), source);
		}

		public static void TrackPopupAction(string phylum, string genus, string milestone = "")
		{
			// -1 marks a report sent before tier data is available.
			int clientTierValue = -1;
			long clientPointValue = -1;

			var loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();

			// Should be non-null, but we retry on loading here, so if we aren't then we won't have level data.
			if(loyaltyFeature != null && loyaltyFeature.GetCurrentLoyaltyTier() != null)
			{
				clientTierValue = loyaltyFeature.GetCurrentLoyaltyTier().tierIndex;
				clientPointValue = loyaltyFeature.GetCurrentLoyaltyPoints();
			}

			ZTrackReport tracker = new ZTrackReport();
			tracker.Counter(ZTrackConst.Counter.loyalty);
			tracker.Kingdom(ZTrackConst.Kingdom.hub);
			tracker.Phylum(phylum);
			tracker.Class(clientTierValue);
			tracker.Family(DeviceInfo.currentDevice.appVersion.ToString());
			tracker.Genus(genus);
			tracker.Value(clientPointValue);
			tracker.Milestone(milestone);
			tracker.Report();
		}
	}
}
