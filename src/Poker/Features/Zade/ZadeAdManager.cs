/*
 * Runs the ad feature: once the server's feature response carries the enabled main lever, it
 * starts the ad SDK and drives four ad slots (prestitial, interstitial, more-games and rewarded).
 * Each slot follows the same cycle: a CanShow check, creation with event subscription and
 * Precache, a shouldShow flag that lets the AdLoaded handler show an ad requested before it
 * finished loading, and disposal on dismiss, skip or failure. Rewarded ads also feed a reward
 * path. The SDK's static CreditAvailable event queues each credit by impression id and sends a
 * grant validation request with its claim and signatures. A Granted reply then shows a banner and
 * adds chips to the local wallet. zadeFeatureData holds every lever and slot name read here and is
 * also changed at runtime (remaining rewarded views, badge flag), while Dispose undoes the screen,
 * app-quit and credit subscriptions, cancels the stored requests and disposes every slot.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;
using Wellezo.Poker.FeatureFramework;
using Wellezo.Zdk;
using Wellezo.ZAP.Unity;

namespace Wellezo.Poker.Features.Zade
{
	/// <summary>
	/// AjaxFeature subclass: GetRequest, ValidateResponse and the HandleSuccess/HandleFailure
	/// overrides fetch and apply the levers. The ShouldShow and GetMgl getters read zadeFeatureData
	/// directly, so they need HandleSuccess to have run before they are called.
	/// </summary>
	[PokerFeature("feature.UnifiedClient.ZadeAdManager")]
	public class ZadeAdManager: AjaxFeature
	{
		/// <summary>
		/// Server grant statuses, matched by enum name. ToString() yields "Granted",
		/// "PreviouslyGranted" or "Failure", and these must equal the grantStatus strings the
		/// validation response carries.
		/// </summary>
		private enum ValidateGrantResponses
		{
			Granted,
			PreviouslyGranted,
			/// <summary>
			/// Also the default when grantStatus is missing, so a reply without that key counts as
			/// a failure in both the validator and the success handler.
			/// </summary>
			Failure
		}

		/// <summary>
		/// Raised through OnVideoFinished. true covers a rewarded ad that was skipped, failed to
		/// display or failed to load; false is sent only for a dismissed rewarded ad.
		/// </summary>
		public delegate void VideoFinishedDelegate(bool didFailToLoad);

		/// <summary>
		/// Raised after OnMglPressedSuccess has overwritten the badge flag with the server's value,
		/// so listeners can re-read CanShowMglbadge.
		/// </summary>
		public delegate void MglShouldShowBadgeUpdated();

		public const string Name = "feature.UnifiedClient.ZadeAdManager";

		/// <summary>
		/// Log channel name passed to every Log.instance.Channel call in this class.
		/// </summary>
		public const string Channel = "ZadeAdManagerChannel";

		/// <summary>
		/// Localization key of the grant banner text; DisplayBannerPopup passes the formatted chip
		/// amount as its argument, spelling the same string inline.
		/// </summary>
		private const string W2eGrantedLocKey = "zade.w2e.chipgranted";

		public const string StitialsPrefabName = "ZadeInterstitial";

		/// <summary>
		/// Prefab name handed to PopupFactory.CreateBanner when a grant succeeds.
		/// </summary>
		public const string W2eGrantedPrefabName = "W2eGrantedPopup";

		/// <summary>
		/// Key of the lever dictionary in the feature response; ValidateResponse and HandleSuccess
		/// spell the same string inline, so a change must be made in all three places.
		/// </summary>
		private const string ZadeResponseKey = "zadeLevers";

		/// <summary>
		/// Key of the status string in the grant validation reply, also spelled inline in the
		/// validator and success handler.
		/// </summary>
		private const string ZadeValidatorGrantStatusKey = "grantStatus";

		/// <summary>
		/// Built from the response's lever dictionary in HandleSuccess and null before that.
		/// Besides levers and slot names it holds w2ERemainingViews and shouldShowMglBadge, which
		/// this class changes at runtime.
		/// </summary>
		public ZadeFeatureData zadeFeatureData;

		/// <summary>
		/// Targeting context filled in SetUpZadeSDK with user auth and handed to runner.Start.
		/// </summary>
		private TargetingContext context;

		private AdsRunner runner;

		/// <summary>
		/// Current ad per slot. Inside this class each is replaced only through its
		/// CreateNewInstanceOf method and set to null by its Dispose method, so null means no ad is
		/// loading or waiting.
		/// </summary>
		public PrestitialAd prestitialAd;

		public InterstitialAd interstitialAd;

		public InterstitialAd moreGamesAd;

		public RewardedAd rewardedAd;

		/// <summary>
		/// Set by the slot's AdLoaded handler and cleared on disposal; lets a later Show call
		/// display the cached ad at once instead of waiting.
		/// </summary>
		private bool isPrestitialLoaded;

		private bool isInterstitialLoaded;

		private bool isMoreGamesListLoaded;

		private bool isRewardedAdLoaded;

		/// <summary>
		/// Set by a Show call. If the ad has not loaded yet, the AdLoaded handler sees the flag and
		/// shows it then; precaching leaves it false, so a preloaded ad waits until Show is called.
		/// </summary>
		private bool shouldShowPrestitial;

		private bool shouldShowInterstitial;

		private bool shouldShowMoreGamesList;

		private bool shouldShowRewardedAd;

		/// <summary>
		/// Latest grant validation request, kept so Dispose can cancel it; each new credit
		/// overwrites it.
		/// </summary>
		private ZadeGrantValidationRequest grantValidationRequest;

		/// <summary>
		/// Latest badge impression request, kept for cancellation in Dispose.
		/// </summary>
		private OnMglPressedRequest onMglPressedRequest;

		/// <summary>
		/// Credits awaiting server validation, keyed by impression id. An entry leaves only in
		/// GrantValidationSuccess, where the Credit is notified and disposed.
		/// </summary>
		private Dictionary<string, Credit> creditsPendingValidation = new Dictionary<string, Credit>();

		public event MglShouldShowBadgeUpdated OnMglShouldShowBadgeUpdated;

		public event VideoFinishedDelegate OnVideoFinished;

		/// <summary>
		/// Teardown: all ad slots are disposed first, which unsubscribes their handlers, then the
		/// screen, app-quit and credit handlers are removed, the stored requests are cancelled, and
		/// base.Dispose runs last.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Disposing ad's in ZadeAdManager.");
			DisposeAllAdSlots();
			// The existence checks avoid touching a ScreenManager or Bootstrap singleton that no
			// longer exists.
			if (BehaviorSingleton<ScreenManager>.IsInstanceValid())
			{
				BehaviorSingleton<ScreenManager>.instance.onScreenLoaded -= OnScreenLoaded;
			}
			if (Bootstrap.doesInstanceExist)
			{
				Bootstrap.instance.AppQuit -= OnAppQuitEvent;
			}
			Credit.CreditAvailable -= OnCreditAvailable;
			// Cancelled and then nulled, so a second Dispose call skips it instead of cancelling
			// the same request again.
			if (grantValidationRequest != null)
			{
				grantValidationRequest.Cancel();
				grantValidationRequest = null;
			}
			if (onMglPressedRequest != null)
			{
				onMglPressedRequest.Cancel();
				onMglPressedRequest = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Request whose response this feature checks in ValidateResponse before applying it.
		/// </summary>
		protected override AjaxRequest GetRequest()
		{
			return new ZadeAdManagerRequest();
		}

		/// <summary>
		/// Accepts a response only if it succeeded with non-empty data and contains the lever
		/// dictionary key. HandleSuccess reads that key without checking, so this gate must stay in
		/// step with it.
		/// </summary>
		protected override bool ValidateResponse(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "Response data received:{0}", response.ToString());
			if (!response.responseData.Contains("zadeLevers"))
			{
				Log.instance.Warning("Data is missing in feature={0}", ZadeAdManager.Name);
				return false;
			}
			return true;
		}

		/// <summary>
		/// On a failed or rejected response, initialization finishes unsuccessfully; no SDK setup,
		/// subscriptions or precaching happen on this path.
		/// </summary>
		protected override void HandleFailure(AjaxResponse response)
		{
			FinishInitialization(false);
		}

		protected override void HandleSuccess(AjaxResponse response)
		{
			// The lever dictionary fully replaces zadeFeatureData, so any values this class had
			// lowered at runtime are reset to the server's.
			CheckableDictionary dictionaryCheckable = response.responseData.GetDictionaryCheckable<CheckableDictionary>("zadeLevers");
			zadeFeatureData = new ZadeFeatureData(dictionaryCheckable);
			// With the main lever off, initialization finishes unsuccessfully and none of the
			// subscriptions below are made.
			if (!zadeFeatureData.zadeLever)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ZadeLever is set to false.");
				FinishInitialization(false);
				return;
			}
			// The SDK runner is started and its environment chosen before
			// FinishInitialization(true) is called.
			SetUpZadeSDK();
			FinishInitialization(true);
			// Subscriptions are made only on this successful path; Dispose removes them.
			Bootstrap.instance.AppQuit += OnAppQuitEvent;
			BehaviorSingleton<ScreenManager>.instance.onScreenLoaded += OnScreenLoaded;
			Credit.CreditAvailable += OnCreditAvailable;
			// Startup precache of the prestitial, skipped if one already exists. Whether an ad is
			// actually created still depends on shouldPrecachePrestitial and CanShowPrestitialAd,
			// which reads base.isInitialized after the FinishInitialization(true) call above.
			if (prestitialAd == null)
			{
				PrecacheNewPrestitialAd();
			}
		}

		/// <summary>
		/// App quit disposes the ad slots only; the event subscriptions stay until Dispose.
		/// </summary>
		private void OnAppQuitEvent()
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnAppQuitEvent called. Disposing all ad slots.");
			DisposeAllAdSlots();
		}

		/// <summary>
		/// Each Dispose method does nothing when its field is null, so calling this from both app
		/// quit and Dispose frees nothing twice.
		/// </summary>
		private void DisposeAllAdSlots()
		{
			DisposePrestitialAdSlot();
			DisposeInterstitialAdSlot();
			DisposeMoreGamesListAd();
			DisposeRewardedAdSlot();
		}

		/// <summary>
		/// Builds the targeting context from the current session and user, then starts the runner
		/// with the app id and this device's platform id.
		/// </summary>
		private void SetUpZadeSDK()
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Setting up zade sdk now.");
			context = new TargetingContext();
			string sessionToken = string.Empty;
			WellezoUsersession currentSessionObject = DapiClientV2.Singleton.CurrentSessionObject;
			// User auth goes into the context only when a session exists and has a non-empty
			// token; otherwise the runner starts without it.
			if (currentSessionObject != null && !string.IsNullOrEmpty(currentSessionObject.SessionToken))
			{
				sessionToken = currentSessionObject.SessionToken;
				// SnId is cast to int and turned into a string, as UserAuthInfo takes its ids as
				// strings.
				int snId = (int)currentSessionObject.SnId;
				context.UserAuthInfo(snId.ToString(), currentSessionObject.Zid.ToString(), sessionToken);
			}
			// When the user's snid is 1, the uid and access token are also copied into the
			// context's two social id fields.
			if (CasinoApp.instance.user.userData.snid.snid == 1)
			{
				context.FacebookId = CasinoApp.instance.user.userData.uid.uid.ToString();
				context.FacebookToken = CasinoApp.instance.user.accessToken.token;
			}
			runner = new AdsRunner();
			runner.Start(context, WellezoConstants.AppId, (int)DeviceInfo.currentDevice.platformId);
			// The staging lever alone picks the environment; when it is false, production is used.
			if (zadeFeatureData.shouldUseZapStaging)
			{
				runner.SetEnvironment(AdsRunner.ZAPEnvironment.staging);
			}
			else
			{
				runner.SetEnvironment(AdsRunner.ZAPEnvironment.production);
			}
			Log.instance.Channel(ZadeAdManager.Channel, "ZADE sdk setup done.");
		}

		/// <summary>
		/// Keeps the more-games ad alive only while the lobby is shown. Loads that failed are
		/// ignored.
		/// </summary>
		private void OnScreenLoaded(string screenName, bool loadSuccess)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "ZadeAdManager.OnScreenLoaded called, screenName={0}, fromScreen={1}, toScreen={2}", screenName, BehaviorSingleton<ScreenManager>.instance.fromScreen, BehaviorSingleton<ScreenManager>.instance.toScreen);
			if (loadSuccess)
			{
				// The decision reads ScreenManager.toScreen, not the screenName argument.
				if (BehaviorSingleton<ScreenManager>.instance.toScreen == "LobbyScreen")
				{
					// Precaches only when no more-games ad exists, so returning to the lobby keeps
					// an ad that is already loaded.
					if (moreGamesAd == null)
					{
						Log.instance.Channel(ZadeAdManager.Channel, "ZadeAdManager.OnScreenLoaded: Switched to lobby screen. Precaching more games list.");
						PrecacheNewMoreGamesListAd();
					}
				}
				else
				{
					// A successful load of any other screen disposes the more-games ad and clears
					// its flags.
					Log.instance.Channel(ZadeAdManager.Channel, "ZadeAdManager.OnScreenLoaded: Switched from lobby screen. Disposing more games list.");
					DisposeMoreGamesListAd();
				}
			}
		}

		/// <summary>
		/// These getters return the lever as is; unlike the CanShow methods they ignore
		/// isInitialized, the main lever and the wifi rule.
		/// </summary>
		public bool ShouldShowBuyPagePlacement()
		{
			return zadeFeatureData.shouldShowW2eBuyPagePlacement;
		}

		public bool ShouldShowLobbyButton()
		{
			return zadeFeatureData.shouldShowW2eLobbyButton;
		}

		public bool ShouldShowLobbyCallout()
		{
			return zadeFeatureData.shouldShowW2eLobbyCallout;
		}

		/// <summary>
		/// Opens the address a clicked ad leads to; an ad without one opens nothing.
		/// </summary>
		public void OpenAdRedirect(Zap.Ad ad)
		{
			if (ad == null || string.IsNullOrEmpty(ad.RedirectUrl))
			{
				// When ad itself is null, the slot is logged as null.
				Log.instance.Warning("ZadeAdManager.OpenAdRedirect: no redirect address for ad in slot={0}", ad == null ? null : ad.SlotName);
				return;
			}

			Log.instance.Channel(ZadeAdManager.Channel, "OpenAdRedirect slot={0} url={1}", ad.SlotName, ad.RedirectUrl);
			Application.OpenURL(ad.RedirectUrl);
		}

		/// <summary>
		/// Instance form of the wifi rule, using this feature's current data.
		/// </summary>
		private bool IsWifiRequiredAndUsed()
		{
			return IsWifiRequiredAndUsed(zadeFeatureData);
		}

		/// <summary>
		/// Returns true when wifi is not required, else whether the app is on wifi. Example:
		/// wifiOnlyLever true while the app is not on wifi returns false, which makes every CanShow
		/// method, and so every show and precache, refuse.
		/// </summary>
		public static bool IsWifiRequiredAndUsed(ZadeFeatureData featureData)
		{
			if (featureData.wifiOnlyLever)
			{
				return DeviceInfo.currentDevice.IsAppUsingWifi();
			}
			return true;
		}

		public bool CanShowMoregames()
		{
			// base.isInitialized is checked first and && short-circuits, so zadeFeatureData is not
			// read before initialization.
			bool canShow = base.isInitialized && zadeFeatureData.zadeLever && zadeFeatureData.moreGamesLever && IsWifiRequiredAndUsed();
			Log.instance.Channel(ZadeAdManager.Channel, "CanShowMoregames={0}", canShow);
			return canShow;
		}

		/// <summary>
		/// Three cases follow the flag: no ad yet creates and precaches one that MGLOnLoaded shows;
		/// a loaded ad is shown now; an existing ad still loading is left alone and MGLOnLoaded
		/// shows it when it arrives.
		/// </summary>
		public void ShowMoreGamesAd()
		{
			if (!CanShowMoregames())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CanShowMoreGames is set to false! Can't request more games.");
				return;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "ShowMoreGamesAd for Ad slot={0}", zadeFeatureData.zadeMoreGamesListAdSlot);
			// Set before the branch so MGLOnLoaded can see it once the requested ad loads.
			shouldShowMoreGamesList = true;
			if (moreGamesAd == null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowMoreGamesAd - MGL ad is null. Creating a new instance of MGL ad");
				// The DisposeMoreGamesListAd call inside resets the flag only when an ad exists;
				// here moreGamesAd is null, so the flag set above survives.
				CreateNewInstanceOfMoreGamesList();
			}
			else if (isMoreGamesListLoaded)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowMoreGamesAd - IsMoreGamesListLoaded is true. Showing ad now");
				// A zade_request event is reported right before each Show of this slot.
				PokerZTrackCall(ZTrackConst.Counter.zade_request.ToString(), "AppId", null, zadeFeatureData.zadeMoreGamesListAdSlot, null, null, null);
				moreGamesAd.Show();
			}
		}

		/// <summary>
		/// Runs only with shouldPrecacheMoreGamesList on. The show flag stays false, so the ad just
		/// waits loaded until ShowMoreGamesAd.
		/// </summary>
		public void PrecacheNewMoreGamesListAd()
		{
			if (zadeFeatureData.shouldPrecacheMoreGamesList)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Precaching AD for AD slot={0}", zadeFeatureData.zadeMoreGamesListAdSlot);
				CreateNewInstanceOfMoreGamesList();
			}
		}

		/// <summary>
		/// Re-checks CanShowMoregames because precache callers do not. The old ad is disposed first
		/// so its handlers are removed and the flags reset. Subscribing before Precache means an
		/// AdLoaded raised during Precache still reaches MGLOnLoaded.
		/// </summary>
		private void CreateNewInstanceOfMoreGamesList()
		{
			if (CanShowMoregames())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CreateNewInstanceOfMoreGamesList for AD slot={0}", zadeFeatureData.zadeMoreGamesListAdSlot);
				DisposeMoreGamesListAd();
				moreGamesAd = new InterstitialAd(zadeFeatureData.zadeMoreGamesListAdSlot);
				SubscribeToMoreGamesListEvents();
				moreGamesAd.Precache();
			}
		}

		/// <summary>
		/// Must add the same seven handlers that UnSubscribeFromMoreGamesListEvents removes, or a
		/// handler stays attached to a disposed ad.
		/// </summary>
		private void SubscribeToMoreGamesListEvents()
		{
			if (moreGamesAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "SubscribeToMoreGamesListEvents");
				moreGamesAd.AdLoaded += MGLOnLoaded;
				moreGamesAd.AdDismissed += MGLOnDismissed;
				moreGamesAd.AdDisplayed += MGLOnDisplayed;
				moreGamesAd.AdFailedToDisplay += MGLOnFailedToDisplay;
				moreGamesAd.AdFailedToLoad += MGLOnFailedToLoad;
				moreGamesAd.AdSkipped += MGLOnSkipped;
				moreGamesAd.AdClicked += MGLOnClicked;
			}
		}

		private void UnSubscribeFromMoreGamesListEvents()
		{
			if (moreGamesAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "UnSubscribeFromMoreGamesListEvents");
				moreGamesAd.AdLoaded -= MGLOnLoaded;
				moreGamesAd.AdDismissed -= MGLOnDismissed;
				moreGamesAd.AdDisplayed -= MGLOnDisplayed;
				moreGamesAd.AdFailedToDisplay -= MGLOnFailedToDisplay;
				moreGamesAd.AdFailedToLoad -= MGLOnFailedToLoad;
				moreGamesAd.AdSkipped -= MGLOnSkipped;
				moreGamesAd.AdClicked -= MGLOnClicked;
			}
		}

		/// <summary>
		/// Unsubscribes before Dispose, then clears both flags so the next instance starts with
		/// nothing loaded and no pending show.
		/// </summary>
		public void DisposeMoreGamesListAd()
		{
			if (moreGamesAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesAd is not null, disposing moreGamesAd.");
				UnSubscribeFromMoreGamesListEvents();
				moreGamesAd.Dispose();
				moreGamesAd = null;
				shouldShowMoreGamesList = false;
				isMoreGamesListLoaded = false;
			}
		}

		/// <summary>
		/// Marks the ad loaded and shows it only if a Show call was made while it loaded; a
		/// precached ad stays ready.
		/// </summary>
		private void MGLOnLoaded(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesList - OnLoaded callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.loaded.ToString(), null);
			isMoreGamesListLoaded = true;
			if (shouldShowMoreGamesList && moreGamesAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "MGLOnLoaded - ShouldShowMoreGamesList is true. Showing ad now");
				PokerZTrackCall(ZTrackConst.Counter.zade_request.ToString(), "AppId", null, zadeFeatureData.zadeMoreGamesListAdSlot, null, null, null);
				moreGamesAd.Show();
			}
		}

		private void MGLOnDisplayed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesList - OnDisplayed callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.view.ToString(), null);
			// Each display counts as a badge impression only while the badge may be shown; the
			// server's reply then updates the flag.
			if (CanShowMglbadge())
			{
				TrackMglBadgeImpression();
			}
		}

		private void MGLOnClicked(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesButton - OnClicked callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.click.ToString(), null);
		}

		/// <summary>
		/// Unlike the other slots, a dismissal here precaches a fresh more-games ad (subject to
		/// shouldPrecacheMoreGamesList) so the next open can show at once.
		/// </summary>
		private void MGLOnDismissed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesList - OnDismissed callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.close.ToString(), null);
			DisposeMoreGamesListAd();
			PrecacheNewMoreGamesListAd();
		}

		/// <summary>
		/// Skip and failures only dispose; the next ShowMoreGamesAd creates a new ad.
		/// </summary>
		private void MGLOnSkipped(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesList - OnSkipped callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.skipped.ToString(), null);
			DisposeMoreGamesListAd();
		}

		private void MGLOnFailedToDisplay(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesList - OnFailedToDisplay callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.failed_display.ToString(), null);
			DisposeMoreGamesListAd();
		}

		private void MGLOnFailedToLoad(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "MoreGamesList - OnFailedToLoad callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.lobby.ToString(), ZTrackConst.Phylum.zade_menu.ToString(), zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.failed_load.ToString(), null);
			DisposeMoreGamesListAd();
		}

		/// <summary>
		/// The badge needs everything the more-games ad needs plus the server's badge flag, which
		/// OnMglPressedSuccess can switch off.
		/// </summary>
		public bool CanShowMglbadge()
		{
			return CanShowMoregames() && zadeFeatureData.shouldShowMglBadge;
		}

		public string GetMglBadgeText()
		{
			return zadeFeatureData.mglBadgeText;
		}

		public string GetMglImageUrl()
		{
			return zadeFeatureData.mglImageUrl;
		}

		/// <summary>
		/// Each call replaces the stored request; only a success callback is passed, so the badge
		/// flag changes only on a successful reply.
		/// </summary>
		public void TrackMglBadgeImpression()
		{
			onMglPressedRequest = new OnMglPressedRequest();
			onMglPressedRequest.Send(onMglPressedRequest.DefaultResponseValidator, OnMglPressedSuccess);
		}

		/// <summary>
		/// Overwrites the local badge flag with the server's and notifies listeners, who can then
		/// hide the badge.
		/// </summary>
		private void OnMglPressedSuccess(AjaxResponse response)
		{
			zadeFeatureData.shouldShowMglBadge = response.responseData.GetBool("zade_shouldShowMglBadge");
			if (this.OnMglShouldShowBadgeUpdated != null)
			{
				this.OnMglShouldShowBadgeUpdated();
			}
		}

		public bool CanShowPrestitialAd()
		{
			// Same gate as the other slots, using prestitialAdLever; base.isInitialized
			// short-circuits the rest.
			bool canShow = base.isInitialized && zadeFeatureData.zadeLever && zadeFeatureData.prestitialAdLever && IsWifiRequiredAndUsed();
			Log.instance.Channel(ZadeAdManager.Channel, "CanShowPrestitialAd={0}", canShow);
			return canShow;
		}

		/// <summary>
		/// Same three-case flow as ShowMoreGamesAd: create and show on load, show now if loaded, or
		/// wait for the load already under way.
		/// </summary>
		public void ShowPrestitialAd()
		{
			if (!CanShowPrestitialAd())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CanShowPrestitialAd is set to false. Can't request prestitial Ad");
				return;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "ShowPrestitialAd for Ad slot={0}", zadeFeatureData.zadePrestitialAdSlot);
			shouldShowPrestitial = true;
			if (prestitialAd == null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowPrestitialAd - prestitial ad is null. Creating a new instance of prestitial ad");
				CreateNewInstanceOfPrestitialAd();
			}
			else if (isPrestitialLoaded)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowPrestitialAd - IsPrestitialLoaded is true. Showing ad now");
				PokerZTrackCall(ZTrackConst.Counter.zade_request.ToString(), "AppId", null, zadeFeatureData.zadePrestitialAdSlot, null, null, null);
				prestitialAd.Show();
			}
		}

		/// <summary>
		/// Called once from HandleSuccess; creates an ad only with shouldPrecachePrestitial on, and
		/// the ad then waits loaded until ShowPrestitialAd.
		/// </summary>
		public void PrecacheNewPrestitialAd()
		{
			if (zadeFeatureData.shouldPrecachePrestitial)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Precaching AD for AD slot={0}", zadeFeatureData.zadePrestitialAdSlot);
				CreateNewInstanceOfPrestitialAd();
			}
		}

		/// <summary>
		/// Reports a zade_decision event each time a new prestitial is created, before the old one
		/// is disposed and the new one subscribed and precached.
		/// </summary>
		private void CreateNewInstanceOfPrestitialAd()
		{
			if (CanShowPrestitialAd())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CreateNewInstanceOfPrestitialAd for AD slot={0}", zadeFeatureData.zadePrestitialAdSlot);
				PokerZTrackCall(ZTrackConst.Counter.zade_decision.ToString(), "AppId", ZTrackConst.Phylum.zade.ToString(), zadeFeatureData.zadePrestitialAdSlot, null, null, null);
				DisposePrestitialAdSlot();
				prestitialAd = new PrestitialAd(zadeFeatureData.zadePrestitialAdSlot);
				SubscribeToPrestitialEvents();
				prestitialAd.Precache();
			}
		}

		/// <summary>
		/// Must mirror UnSubscribeFromPrestitialEvents handler for handler.
		/// </summary>
		private void SubscribeToPrestitialEvents()
		{
			if (prestitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "SubscribeToPrestitialEvents");
				prestitialAd.AdLoaded += PrestitialOnLoaded;
				prestitialAd.AdDismissed += PrestitialOnDismissed;
				prestitialAd.AdDisplayed += PrestitialOnDisplayed;
				prestitialAd.AdFailedToDisplay += PrestitialOnFailedToDisplay;
				prestitialAd.AdFailedToLoad += PrestitialOnFailedToLoad;
				prestitialAd.AdSkipped += PrestitialOnSkipped;
				prestitialAd.AdClicked += PrestitialOnClicked;
			}
		}

		private void UnSubscribeFromPrestitialEvents()
		{
			if (prestitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "UnSubscribeFromPrestitialEvents");
				prestitialAd.AdLoaded -= PrestitialOnLoaded;
				prestitialAd.AdDismissed -= PrestitialOnDismissed;
				prestitialAd.AdDisplayed -= PrestitialOnDisplayed;
				prestitialAd.AdFailedToDisplay -= PrestitialOnFailedToDisplay;
				prestitialAd.AdFailedToLoad -= PrestitialOnFailedToLoad;
				prestitialAd.AdSkipped -= PrestitialOnSkipped;
				prestitialAd.AdClicked -= PrestitialOnClicked;
			}
		}

		/// <summary>
		/// Unsubscribes before Dispose and clears both flags so the next prestitial starts fresh.
		/// </summary>
		public void DisposePrestitialAdSlot()
		{
			if (prestitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "PrestitialAd is not null, disposing prestitialAd.");
				UnSubscribeFromPrestitialEvents();
				prestitialAd.Dispose();
				prestitialAd = null;
				shouldShowPrestitial = false;
				isPrestitialLoaded = false;
			}
		}

		/// <summary>
		/// Shows immediately only if ShowPrestitialAd asked while loading.
		/// </summary>
		private void PrestitialOnLoaded(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnLoaded callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.loaded.ToString(), null);
			isPrestitialLoaded = true;
			if (shouldShowPrestitial && prestitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "PrestitialOnLoaded - ShouldShowPrestitial is true. Showing ad now");
				PokerZTrackCall(ZTrackConst.Counter.zade_request.ToString(), "AppId", null, zadeFeatureData.zadePrestitialAdSlot, null, null, null);
				prestitialAd.Show();
			}
		}

		private void PrestitialOnDisplayed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnDisplayed callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.view.ToString(), null);
		}

		private void PrestitialOnClicked(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnClicked callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.click.ToString(), null);
		}

		/// <summary>
		/// Dismissal only disposes; no new prestitial is precached, so the next ShowPrestitialAd
		/// creates one and shows it on load.
		/// </summary>
		private void PrestitialOnDismissed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnDismissed callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.close.ToString(), null);
			DisposePrestitialAdSlot();
		}

		/// <summary>
		/// Skip and failures dispose the slot the same way as a dismissal.
		/// </summary>
		private void PrestitialOnSkipped(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnSkipped callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.skipped.ToString(), null);
			DisposePrestitialAdSlot();
		}

		private void PrestitialOnFailedToDisplay(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnFailedToDisplay callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.failed_display.ToString(), null);
			DisposePrestitialAdSlot();
		}

		private void PrestitialOnFailedToLoad(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Prestitial - OnFailedToLoad callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_prestitial.ToString(), zadeFeatureData.zadePrestitialAdSlot, string.Empty, ZTrackConst.Genus.failed_load.ToString(), null);
			DisposePrestitialAdSlot();
		}

		/// <summary>
		/// Same gate as the other slots, using interstitalAdLever.
		/// </summary>
		public bool CanShowInterstitialAd()
		{
			bool canShow = base.isInitialized && zadeFeatureData.zadeLever && zadeFeatureData.interstitalAdLever && IsWifiRequiredAndUsed();
			Log.instance.Channel(ZadeAdManager.Channel, "CanShowInterstitialAd={0}", canShow);
			return canShow;
		}

		/// <summary>
		/// Same three-case flow as the other slots, with a zade_request report before an immediate
		/// Show.
		/// </summary>
		public void ShowInterstitialAd()
		{
			if (!CanShowInterstitialAd())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CanShowInterstitialAd is set to false. Can't request interstitial Ad");
				return;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "ShowInterstitialAd for Ad slot={0}", zadeFeatureData.zadeInterstitialAdSlot);
			shouldShowInterstitial = true;
			if (interstitialAd == null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowInterstitialAd - interstitial ad is null. Creating a new instance of interstitial ad");
				CreateNewInstanceOfInterstitialAd();
			}
			else if (isInterstitialLoaded)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowInterstitialAd - IsInterstitialLoaded is true. Showing ad now");
				PokerZTrackCall(ZTrackConst.Counter.zade_request.ToString(), "AppId", null, zadeFeatureData.zadeInterstitialAdSlot, null, null, null);
				interstitialAd.Show();
			}
		}

		/// <summary>
		/// Creates an ad only with shouldPrecacheInterstitial on; the ad then waits loaded until
		/// ShowInterstitialAd.
		/// </summary>
		public void PrecacheNewInterstitialAd()
		{
			if (zadeFeatureData.shouldPrecacheInterstitial)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Precaching AD for AD slot={0}", zadeFeatureData.zadeInterstitialAdSlot);
				CreateNewInstanceOfInterstitialAd();
			}
		}

		/// <summary>
		/// Reports zade_decision, disposes any old interstitial, then subscribes before Precache so
		/// an early AdLoaded is not missed.
		/// </summary>
		private void CreateNewInstanceOfInterstitialAd()
		{
			if (CanShowInterstitialAd())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CreateNewInstanceOfInterstitialAd for AD slot={0}", zadeFeatureData.zadeInterstitialAdSlot);
				PokerZTrackCall(ZTrackConst.Counter.zade_decision.ToString(), "AppId", ZTrackConst.Phylum.zade.ToString(), zadeFeatureData.zadeInterstitialAdSlot, null, null, null);
				DisposeInterstitialAdSlot();
				interstitialAd = new InterstitialAd(zadeFeatureData.zadeInterstitialAdSlot);
				SubscribeToInterstitialEvents();
				interstitialAd.Precache();
			}
		}

		/// <summary>
		/// Must mirror UnSubscribeFromInterstitialEvents handler for handler.
		/// </summary>
		private void SubscribeToInterstitialEvents()
		{
			if (interstitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "SubscribeToInterstitialEvents");
				interstitialAd.AdLoaded += InterstitialOnLoaded;
				interstitialAd.AdDismissed += InterstitialOnDismissed;
				interstitialAd.AdDisplayed += InterstitialOnDisplayed;
				interstitialAd.AdFailedToDisplay += InterstitialOnFailedToDisplay;
				interstitialAd.AdFailedToLoad += InterstitialOnFailedToLoad;
				interstitialAd.AdSkipped += InterstitialOnSkipped;
				interstitialAd.AdClicked += InterstitialOnClicked;
			}
		}

		private void UnSubscribeFromInterstitialEvents()
		{
			if (interstitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "UnSubscribeFromInterstitialEvents");
				interstitialAd.AdLoaded -= InterstitialOnLoaded;
				interstitialAd.AdDismissed -= InterstitialOnDismissed;
				interstitialAd.AdDisplayed -= InterstitialOnDisplayed;
				interstitialAd.AdFailedToDisplay -= InterstitialOnFailedToDisplay;
				interstitialAd.AdFailedToLoad -= InterstitialOnFailedToLoad;
				interstitialAd.AdSkipped -= InterstitialOnSkipped;
				interstitialAd.AdClicked -= InterstitialOnClicked;
			}
		}

		/// <summary>
		/// Unsubscribes before Dispose and clears both flags so the next interstitial starts fresh.
		/// </summary>
		public void DisposeInterstitialAdSlot()
		{
			if (interstitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "InterstitialAd is not null, disposing interstitialAd.");
				UnSubscribeFromInterstitialEvents();
				interstitialAd.Dispose();
				interstitialAd = null;
				shouldShowInterstitial = false;
				isInterstitialLoaded = false;
			}
		}

		/// <summary>
		/// Shows immediately only if ShowInterstitialAd asked while loading.
		/// </summary>
		private void InterstitialOnLoaded(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnLoaded callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.loaded.ToString(), null);
			isInterstitialLoaded = true;
			if (shouldShowInterstitial && interstitialAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "InterstitialOnLoaded - ShouldShowInterstital is true. Showing ad now");
				PokerZTrackCall(ZTrackConst.Counter.zade_request.ToString(), "AppId", null, zadeFeatureData.zadeInterstitialAdSlot, null, null, null);
				interstitialAd.Show();
			}
		}

		private void InterstitialOnDisplayed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnDisplayed callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.view.ToString(), null);
		}

		private void InterstitialOnClicked(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnClicked callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.click.ToString(), null);
		}

		/// <summary>
		/// Dismissal, skip and both failures only dispose; the next ShowInterstitialAd creates a
		/// new ad.
		/// </summary>
		private void InterstitialOnDismissed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnDismissed callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.close.ToString(), null);
			DisposeInterstitialAdSlot();
		}

		private void InterstitialOnSkipped(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnSkipped callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.skipped.ToString(), null);
			DisposeInterstitialAdSlot();
		}

		private void InterstitialOnFailedToDisplay(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnFailedToDisplay callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.failed_display.ToString(), null);
			DisposeInterstitialAdSlot();
		}

		private void InterstitialOnFailedToLoad(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Interstitial - OnFailedToLoad callback called");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_interstitial.ToString(), zadeFeatureData.zadeInterstitialAdSlot, string.Empty, ZTrackConst.Genus.failed_load.ToString(), null);
			DisposeInterstitialAdSlot();
		}

		/// <summary>
		/// Handler for the static Credit.CreditAvailable event attached in HandleSuccess; non-null
		/// credits go on to validation.
		/// </summary>
		private void OnCreditAvailable(Credit credit)
		{
			if (credit == null)
			{
				Log.instance.Warning("OnCreditAvailable recieved a null credit from zade sdk.");
				return;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "Inside OnCreditAvailable with credit impressionId={0}", credit.ImpressionId);
			SendGrantValidationRequest(credit);
		}

		/// <summary>
		/// Records the credit under its impression id, then sends its claim, payload and signatures
		/// for server validation. The reply arrives in GrantValidationValidator, then in
		/// GrantValidationSuccess or GrantValidationFailure.
		/// </summary>
		private void SendGrantValidationRequest(Credit credit)
		{
			if (credit == null)
			{
				Log.instance.Warning("SendGrantValidationRequest recieved a null credit. We won't be sending a credit validation request");
				return;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "Adding a credit with impressionId={0} to pending credits dictionary", credit.ImpressionId);
			// A repeated impression id keeps the first stored Credit, yet a new validation request
			// is still sent for the incoming one.
			if (!creditsPendingValidation.ContainsKey(credit.ImpressionId))
			{
				creditsPendingValidation.Add(credit.ImpressionId, credit);
			}
			else
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Credit with impressionId={0} already exists in pending credit dictionary", credit.ImpressionId);
			}
			// The claim, the payload and their signatures are passed as received; this class does
			// not check them itself.
			grantValidationRequest = new ZadeGrantValidationRequest(credit.ImpressionId, credit.RewardClaim, credit.RewardClaimSignature, credit.ProviderPayload, credit.ProviderPayloadSignature);
			grantValidationRequest.Send(GrantValidationValidator, GrantValidationSuccess, GrantValidationFailure);
		}

		/// <summary>
		/// Rejects an unsuccessful or empty response and any reply whose grantStatus is Failure or
		/// missing, since the default is Failure. Granted, PreviouslyGranted and any other string
		/// pass through to GrantValidationSuccess.
		/// </summary>
		protected bool GrantValidationValidator(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				Log.instance.Channel(ZadeAdManager.Channel, "GrantValidationValidator failed with IsResponseSuccessfulDataNotNullOrEmpty check");
				return false;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "Response data received:{0}", response.responseData.ToString());
			string grantStatus = response.responseData.GetString("grantStatus", ValidateGrantResponses.Failure.ToString());
			if (grantStatus == ValidateGrantResponses.Failure.ToString())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "GrantValidationValidator failed.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The credit stays in creditsPendingValidation on this path. The tracking event carries
		/// the Failure status, app version and chips per view.
		/// </summary>
		protected void GrantValidationFailure(AjaxResponse response)
		{
			Log.instance.Error("ZadeAdManager: ZadeGrantValidationRequest failed. Users won't be granted chips for watching a video!");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.credit_available.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), string.Empty, DeviceInfo.currentDevice.appVersion.ToString(), ValidateGrantResponses.Failure.ToString(), zadeFeatureData.w2EChipsPerView.ToString());
		}

		/// <summary>
		/// Reads the impression id, status and server view count. It then reports the outcome and
		/// releases the pending credit, granting chips only when the status is Granted.
		/// </summary>
		protected void GrantValidationSuccess(AjaxResponse response)
		{
			string impressionId = response.responseData.GetString("w2eImpressionId", string.Empty);
			string grantStatus = response.responseData.GetString("grantStatus", ValidateGrantResponses.Failure.ToString());
			int remainingViews = response.responseData.GetInt("zade_w2e_remainingViews", 0);
			// Only lowers the local count. Example: local 5 and server 3 gives 3; local 5 and
			// server 7 stays 5; a missing key reads as 0 and drops it to 0, disabling rewarded
			// ads.
			if (remainingViews < zadeFeatureData.w2ERemainingViews)
			{
				zadeFeatureData.w2ERemainingViews = remainingViews;
			}
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.credit_available.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), string.Empty, DeviceInfo.currentDevice.appVersion.ToString(), grantStatus, zadeFeatureData.w2EChipsPerView.ToString());
			// Runs for every status that passed the validator, so the Credit is notified and
			// disposed for PreviouslyGranted as well. An id not in the dictionary removes nothing.
			RemovePendingCreditAndDispose(impressionId);
			// A previously granted credit adds no chips and shows no banner.
			if (grantStatus == ValidateGrantResponses.PreviouslyGranted.ToString())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Credit object with impressionId={0} has already been granted before. Not adding chips to wallet again.", impressionId);
			}
			else if (grantStatus == ValidateGrantResponses.Granted.ToString())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Validation successful for credit object with impressionId={0}", impressionId);
				// Banner first, then chips; any status other than the two named ones does neither.
				DisplayBannerPopup();
				AddGrantAmountToWallet();
			}
		}

		/// <summary>
		/// NotifyGranted is called while the Credit is still in the dictionary and undisposed; it
		/// is disposed only after removal.
		/// </summary>
		private void RemovePendingCreditAndDispose(string impressionId)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Removing credit object from pending credits with impressionId={0}", impressionId);
			if (creditsPendingValidation.ContainsKey(impressionId))
			{
				Credit credit = creditsPendingValidation[impressionId];
				credit.NotifyGranted();
				creditsPendingValidation.Remove(impressionId);
				credit.Dispose();
			}
		}

		private void DisplayBannerPopup()
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Creating zadeBanner with name={0} to show user recieved a grant", W2eGrantedPrefabName);
			// The lambda runs once the banner object exists and fills in its body text.
			Singleton<PopupFactory>.instance.CreateBanner(W2eGrantedPrefabName, delegate(GameObject popup)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Banner is created");
				BannerPopup bannerPopup = popup.GetComponent<BannerPopup>();
				if (bannerPopup == null)
				{
					// Returning here leaves the prefab's own text on the banner.
					Log.instance.Error("Missing BannerPopup on the prefab={0}. Will show the default text on the banner", W2eGrantedPrefabName);
					return;
				}
				// Chips are formatted with no decimals and passed as the localized string's
				// argument.
				string chipsText = StringFormatUtility.FormatLongForShortCurrency(zadeFeatureData.w2EChipsPerView, maxAllowedDecimals: 0);
				string bannerText = ExtensionMethods.ZLocalize("zade.w2e.chipgranted", chipsText);
				bannerPopup.bodyLabel.text = bannerText;
				Log.instance.Channel(ZadeAdManager.Channel, "Setting the banner text to be={0}", bannerText);
			});
		}

		/// <summary>
		/// Adds w2EChipsPerView to the locally held chip total only; nothing is sent to the server
		/// from here. A null user returns silently.
		/// </summary>
		private void AddGrantAmountToWallet()
		{
			User user = CasinoApp.instance.user;
			if (user == null)
			{
				return;
			}
			PokerUserData pokerUserData = user.userData as PokerUserData;
			if (pokerUserData == null)
			{
				Log.instance.Error("Got null PokerUserData in AddGrantAmountToWallet in ZadeAdManager. Won't be able to add grant chips to player wallet");
			}
			else
			{
				pokerUserData.totalChips += zadeFeatureData.w2EChipsPerView;
			}
		}

		/// <summary>
		/// Rewarded ads also need w2ERemainingViews above zero. Example: with 1 left, a display
		/// brings it to 0 and every later call returns false. Within this class the count only
		/// falls, by each display and by a smaller server value in GrantValidationSuccess.
		/// </summary>
		public bool CanShowRewardedAd()
		{
			bool canShow = base.isInitialized && zadeFeatureData.zadeLever && zadeFeatureData.isRewardedAdEnabled && zadeFeatureData.w2ERemainingViews > 0 && IsWifiRequiredAndUsed();
			Log.instance.Channel(ZadeAdManager.Channel, "CanShowRewardedAd={0}", canShow);
			return canShow;
		}

		/// <summary>
		/// Same three-case flow as the other slots, except that no zade_request event is reported
		/// before Show.
		/// </summary>
		public void ShowRewardedAd()
		{
			if (!CanShowRewardedAd())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CanShowRewardedAd is set to false. Can't request a rewarded Ad");
				return;
			}
			Log.instance.Channel(ZadeAdManager.Channel, "ShowRewardedAd for Ad slot={0}", zadeFeatureData.zadeRewardedAdSlot);
			shouldShowRewardedAd = true;
			if (rewardedAd == null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowRewardedAd - rewarded ad is null. Creating a new instance of rewarded ad");
				CreateNewInstanceOfRewardedAd();
			}
			else if (isRewardedAdLoaded)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "ShowRewardedAd - IsRewardedAdLoaded is true. Showing ad now");
				rewardedAd.Show();
			}
		}

		/// <summary>
		/// Creates an ad only with shouldPrecacheW2e on; the ad then waits loaded until
		/// ShowRewardedAd.
		/// </summary>
		public void PrecacheNewRewardedAd()
		{
			if (zadeFeatureData.shouldPrecacheW2e)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "Precaching AD for AD slot={0}", zadeFeatureData.zadeRewardedAdSlot);
				CreateNewInstanceOfRewardedAd();
			}
		}

		/// <summary>
		/// DidOfferAd is called right after Precache. The skip and failure handlers call
		/// DidNotOfferAd on the same object, which is why they do so before DisposeRewardedAdSlot
		/// nulls the field.
		/// </summary>
		private void CreateNewInstanceOfRewardedAd()
		{
			if (CanShowRewardedAd())
			{
				Log.instance.Channel(ZadeAdManager.Channel, "CreateNewInstanceOfRewardedAd for AD slot={0}", zadeFeatureData.zadeRewardedAdSlot);
				DisposeRewardedAdSlot();
				rewardedAd = new RewardedAd(zadeFeatureData.zadeRewardedAdSlot);
				SubscribeToRewardedAdEvents();
				rewardedAd.Precache();
				rewardedAd.DidOfferAd();
			}
		}

		/// <summary>
		/// Must mirror UnSubscribeFromRewardedAdEvents handler for handler.
		/// </summary>
		private void SubscribeToRewardedAdEvents()
		{
			if (rewardedAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "SubscribeToRewardedAdEvents");
				rewardedAd.AdLoaded += OnRewardedAdLoaded;
				rewardedAd.AdDisplayed += OnRewardedAdDisplayed;
				rewardedAd.AdClicked += OnRewardedAdClicked;
				rewardedAd.AdDismissed += OnRewardedAdDismissed;
				rewardedAd.AdFailedToDisplay += OnRewardedAdFailedToDisplay;
				rewardedAd.AdFailedToLoad += OnRewardedAdFailedToLoad;
				rewardedAd.AdSkipped += OnRewardedAdSkipped;
			}
		}

		private void UnSubscribeFromRewardedAdEvents()
		{
			if (rewardedAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "UnSubscribeFromRewardedAdEvents");
				rewardedAd.AdLoaded -= OnRewardedAdLoaded;
				rewardedAd.AdDisplayed -= OnRewardedAdDisplayed;
				rewardedAd.AdClicked -= OnRewardedAdClicked;
				rewardedAd.AdDismissed -= OnRewardedAdDismissed;
				rewardedAd.AdFailedToDisplay -= OnRewardedAdFailedToDisplay;
				rewardedAd.AdFailedToLoad -= OnRewardedAdFailedToLoad;
				rewardedAd.AdSkipped -= OnRewardedAdSkipped;
			}
		}

		/// <summary>
		/// Unsubscribes before Dispose and clears both flags so the next rewarded ad starts fresh.
		/// </summary>
		public void DisposeRewardedAdSlot()
		{
			if (rewardedAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "RewardedAd is not null, disposing rewardedAd.");
				UnSubscribeFromRewardedAdEvents();
				rewardedAd.Dispose();
				rewardedAd = null;
				shouldShowRewardedAd = false;
				isRewardedAdLoaded = false;
			}
		}

		/// <summary>
		/// Shows immediately only if ShowRewardedAd asked while loading.
		/// </summary>
		private void OnRewardedAdLoaded(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdLoaded");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.loaded.ToString(), null);
			isRewardedAdLoaded = true;
			if (shouldShowRewardedAd && rewardedAd != null)
			{
				Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdLoaded - shouldShowRewardedAd is true. Showing ad now");
				rewardedAd.Show();
			}
		}

		private void OnRewardedAdDisplayed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdDisplayed");
			// Each display uses up one view before it is tracked, so CanShowRewardedAd reflects it
			// at once.
			DecrementRemaningViews();
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.view.ToString(), null);
		}

		private void OnRewardedAdClicked(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdClicked");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.click.ToString(), null);
		}

		/// <summary>
		/// A dismissal counts as a finished video: didFailToLoad is false, so the video-finished
		/// request is sent.
		/// </summary>
		private void OnRewardedAdDismissed(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdDismissed");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.close.ToString(), null);
			DisposeRewardedAdSlot();
			VideoFinished(didFailToLoad: false);
		}

		/// <summary>
		/// A skip is treated like a failure: didFailToLoad is true, so no video-finished request is
		/// sent.
		/// </summary>
		private void OnRewardedAdSkipped(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdSkipped");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.skipped.ToString(), null);
			if (rewardedAd != null)
			{
				rewardedAd.DidNotOfferAd();
			}
			DisposeRewardedAdSlot();
			VideoFinished(didFailToLoad: true);
		}

		private void OnRewardedAdFailedToDisplay(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdFailedToDisplay");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.failed_display.ToString(), null);
			if (rewardedAd != null)
			{
				rewardedAd.DidNotOfferAd();
			}
			DisposeRewardedAdSlot();
			VideoFinished(didFailToLoad: true);
		}

		private void OnRewardedAdFailedToLoad(object sender, EventArgs e)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "OnRewardedAdFailedToLoad");
			PokerZTrackCall(ZTrackConst.Counter.flow.ToString(), ZTrackConst.Kingdom.popup_dialog.ToString(), ZTrackConst.Phylum.zade_w2e.ToString(), zadeFeatureData.zadeRewardedAdSlot, string.Empty, ZTrackConst.Genus.failed_load.ToString(), null);
			if (rewardedAd != null)
			{
				rewardedAd.DidNotOfferAd();
			}
			DisposeRewardedAdSlot();
			VideoFinished(didFailToLoad: true);
		}

		/// <summary>
		/// Each handler disposes the slot before calling this, so OnVideoFinished listeners find
		/// rewardedAd null and a ShowRewardedAd from them creates a fresh ad.
		/// </summary>
		private void VideoFinished(bool didFailToLoad)
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Video finished called. didFailToLoad={0}", didFailToLoad);
			if (!didFailToLoad)
			{
				SendVideoFinishedRequest();
			}
			if (this.OnVideoFinished != null)
			{
				this.OnVideoFinished(didFailToLoad);
			}
		}

		/// <summary>
		/// Only the default validator is passed and the request is not stored, so Dispose cannot
		/// cancel it.
		/// </summary>
		private void SendVideoFinishedRequest()
		{
			Log.instance.Channel(ZadeAdManager.Channel, "Sending video ended request");
			ZadeVideoFinishedRequest zadeVideoFinishedRequest = new ZadeVideoFinishedRequest();
			zadeVideoFinishedRequest.Send(zadeVideoFinishedRequest.DefaultResponseValidator);
		}

		public void DecrementRemaningViews()
		{
			// No floor at zero: at 0 it becomes -1, which CanShowRewardedAd still treats as no
			// views left.
			zadeFeatureData.w2ERemainingViews--;
			Log.instance.Channel(ZadeAdManager.Channel, "Decremented w2eRemainingViews. Remaining views={0}", zadeFeatureData.w2ERemainingViews);
		}

		/// <summary>
		/// Copies the seven arguments into one ZTrackReport in order and sends it; klass fills the
		/// Class field. Callers pass null or string.Empty for unused fields, and value defaults to
		/// null.
		/// </summary>
		private void PokerZTrackCall(string counter, string kingdom, string phylum, string klass, string family, string genus, string value = null)
		{
			ZTrackReport zTrackReport = new ZTrackReport();
			zTrackReport.Counter(counter);
			zTrackReport.Kingdom(kingdom);
			zTrackReport.Phylum(phylum);
			zTrackReport.Class(klass);
			zTrackReport.Family(family);
			zTrackReport.Genus(genus);
			zTrackReport.Value(value);
			zTrackReport.Report();
		}
	}
}
