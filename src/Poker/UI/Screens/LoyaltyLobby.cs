/*
 * Shows a loyalty symbol in the lobby once the loyalty feature loads, and hides it otherwise. A
 * press on this object sends a tracking report and then opens the loyalty hub popup. The base
 * LoyaltyUIUpdater drives the start and feature-load callbacks. Tracking always runs before
 * OpenHubButton, which does nothing while any popup is already active.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.UI.Loyalty;
using Wellezo.Poker.Unity.Loyalty.VipHub;

namespace Wellezo.Poker.UI.Screens
{
	public class LoyaltyLobby : LoyaltyUIUpdater
	{
		private const string loyaltyPopupName = "LoyaltyHub";
		private const string loyaltyPopupSource = "lobby_button";

		[RequireField]
		[SerializeField] private GameObject loyaltySymbol;
															 
		protected override void HandleStart()
		{
			// The symbol stays hidden until the feature load result arrives, so a pending or
			// failed load never shows it.
			loyaltySymbol.SetActive(false);

		}
		protected override void HandleFeatureLoadFail()
		{
			loyaltySymbol.SetActive(false);
		}
		protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
		{
			loyaltySymbol.SetActive(true);
		}

		public void OnPress(bool isDown)
		{
			if (this.PressInsideSelf(isDown))
			{
				TrackButtonAction();
				OpenHubButton();
			}
		}

		private void TrackButtonAction()
		{
			// Both values stay -1 in the report when the loyalty feature isn't cached or has no
			// current tier.
			int tierIndex = -1;
			long points = -1;
			var loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
			if (loyaltyFeature != null && loyaltyFeature.GetCurrentLoyaltyTier() != null)
			{
				tierIndex = loyaltyFeature.GetCurrentLoyaltyTier().tierIndex;
				points = loyaltyFeature.GetCurrentLoyaltyPoints();
			}
			ZTrackReport zTrack = new ZTrackReport();
			zTrack.Counter(ZTrackConst.Counter.loyalty)
				.Kingdom(ZTrackConst.Kingdom.loyalty_lobby_button)
				.Class(tierIndex)
				.Family(DeviceInfo.currentDevice.appVersion.ToString())
				.Genus(ZTrackConst.Genus.click)
				.Value(points)
				.Report();
		}

		private void OpenHubButton()
		{
			if (Singleton<PopupManager>.instance.popupDisplayer != null && Singleton<PopupManager>.instance.popupDisplayer.GetActivePopup() != null)
			{
				return;// Don't activate another popup when one is still active
			}
			ShowHub();
		}

		private void ShowHub()
		{
			var popupFactory = Singleton<PopupFactory>.instance;
			// The callback tags the new hub popup with the lobby-button source. A null object, or
			// one without a LoyaltyHubPopup component, is left as it is.
			popupFactory.CreatePopup(loyaltyPopupName, (popupObj) =>
			{
				if (popupObj == null)
				{
					return;
				}
				var loyaltyHubPopup = popupObj.GetComponent<LoyaltyHubPopup>();
				if (loyaltyHubPopup != null)
				{
					loyaltyHubPopup.source = loyaltyPopupSource;
				}
				return;
			}, false);
		}
	}
}
