/*
 * Runs a watch-to-earn button that sits either in the lobby or on the buy page. Start hides the
 * button and requests the ZadeAdManager feature. The success callback makes the button hidden,
 * disabled or enabled, and it subscribes to the manager's video-finished event only when the
 * button is enabled. Pressing the button disables it and opens a prompt popup. The popup's load
 * callback enables the button again and sets whether the video plays at once. All visual changes
 * go through ChangeState, and each decision sends a tracking counter. OnDestroy cancels the
 * pending request and unsubscribes.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Zade;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Unity;

namespace Wellezo.Poker.Unity.Zade
{
	public class W2EButtonController : Behavior
	{
		// Loc keys
		private const string MessageLabelLocKey = "w2e.buypage.claimChips";
		private const string MessageLabelDisabledLocKey = "w2e.buypage.claimChips.disabled";

		private const string WatchToEarnPromptPopupName = "WatchToEarnPrompt";

		/// <summary>
		/// Handed to the popup's controller in OnPopupLoaded for both placements.
		/// </summary>
		private const int DelayBeforePlayingFirstVideo = 400; //Constant time to wait before playing the first ad.

		private enum ButtonLocation
		{
			LOBBY,
			BUYPAGE,
		}

		[RequireField]
		[SerializeField]
		private UIButton w2eButton = null;

		[SerializeField]
		private UILabel messageLabel = null;

		[RequireField]
		[SerializeField]
		private ButtonLocation buttonLocation = ButtonLocation.LOBBY;

		private enum W2EButtonStates
		{
			START,
			HIDDEN,
			DISABLED,
			ENABLED
		}

		/// <summary>
		/// ChangeState never targets START, so the first ChangeState(HIDDEN) in Start always
		/// differs from it and deactivates the object, even if the object began active in the
		/// scene.
		/// </summary>
		private W2EButtonStates currentButtonState = W2EButtonStates.START;
		/// <summary>
		/// Stays null until the feature initializes with the button enabled. Later ENABLED
		/// transitions from OnPopupLoaded or VideoFinished reuse this value.
		/// </summary>
		private string formattedChipAmount = null;

		/// <summary>
		/// Starts as the empty cancelable, so OnDestroy can call Cancel even if Start never made a
		/// request.
		/// </summary>
		private Casino.Utility.ICancelable zadeAdManagerRequest = Casino.Utility.EmptyCancelable.Instance;


		private void Awake()
		{
			if (buttonLocation == ButtonLocation.BUYPAGE)
			{
				// Only the buy page needs a label. The lobby works without one because
				// SetMessageLabelText skips a null label.
				AssertTrue(messageLabel != null, "W2EButtonController has no message label on the buypage");
			}
		}

		public void Start()
		{
			ChangeState(W2EButtonStates.HIDDEN);
			// The request comes after hiding, so the button stays invisible until one of the two
			// callbacks chooses its state.
			zadeAdManagerRequest = PokerApp.instance.features.Request<ZadeAdManager>(OnFeatureInitialized, OnFeatureFailed, false);
		}

		public void OnDestroy()
		{
			zadeAdManagerRequest.Cancel();
			RemoveHandlers();
		}

		public void ButtonPressed()
		{
			// While the popup loads, the button shows the disabled label. It goes back to ENABLED
			// only if the loaded popup carries its controller.
			ChangeState(W2EButtonStates.DISABLED);

			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: Watch to earn button pressed.", GetType().Name);

			TrackStats(ZTrackConst.Genus.click.ToString());
			Singleton<PopupFactory>.instance.OverlayPopupWithLoadingOverlay(WatchToEarnPromptPopupName, OnPopupLoaded, true);
		}

		private void OnPopupLoaded(GameObject popup)
		{
			var w2eController = popup.GetComponent<WatchToEarnPromptController>();

			if (w2eController != null)
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: Watch to earn popup loaded.", GetType().Name);

				ChangeState(W2EButtonStates.ENABLED);

				// In the lobby the popup shows its prompt first. On the buy page it starts the
				// video as soon as it loads.
				if (buttonLocation == ButtonLocation.LOBBY) //If we came from the lobby 
				{
					w2eController.shouldPlayVideoOnLoad = false; //Should not play video on load.
				}
				else //Otherwise
				{
					w2eController.shouldPlayVideoOnLoad = true; //Should play video on load.
				}

				w2eController.canShowPopupFromAnyScreen = true;
				w2eController.delayBeforeStartingFirstVideo = DelayBeforePlayingFirstVideo;
			}
			else
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: Watch to earn popup doesn't have controller script.", GetType().Name);

				ChangeState(W2EButtonStates.DISABLED);

				TrackStats(ZTrackConst.Genus.failure.ToString());
			}
		}

		private void OnFeatureInitialized(ZadeAdManager zadeAdManager)
		{
			// The placement checks come before the ad-availability check. A user outside the
			// placement therefore gets a hidden button, never a disabled one.
			if (buttonLocation == ButtonLocation.BUYPAGE && !zadeAdManager.ShouldShowBuyPagePlacement())
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: OnFeatureInitialized - shouldShowBuyPagePlacement is false. You might not be in the experiment. Hiding the button.", GetType().Name);

				TrackStats(ZTrackConst.Genus.hidden.ToString());
				ChangeState(W2EButtonStates.HIDDEN);
			}
			else if (buttonLocation == ButtonLocation.LOBBY && !zadeAdManager.ShouldShowLobbyButton())
			{
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: OnFeatureInitialized - ShouldShowLobbyButton is false. You might not be in the experiment. Hiding the button.", GetType().Name);

				TrackStats(ZTrackConst.Genus.hidden.ToString());
				ChangeState(W2EButtonStates.HIDDEN);
			}	
			else if (!zadeAdManager.CanShowRewardedAd())
			{	
				Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: OnFeatureInitialized - CanShowRewardedAd is false. Disabling the button.", GetType().Name);

				TrackStats(ZTrackConst.Genus.disabled.ToString());
				ChangeState(W2EButtonStates.DISABLED);
				
			}
			else
			{
				// Unsubscribing from the cached manager first keeps VideoFinished from being
				// attached twice when that cached manager is the same instance.
				RemoveHandlers();
				zadeAdManager.OnVideoFinished += VideoFinished;

				formattedChipAmount = StringFormatUtility.FormatLongForDollarCurrency(zadeAdManager.zadeFeatureData.w2EChipsPerView, true);
				SetMessageLabelText(MessageLabelLocKey.ZLocalize(formattedChipAmount));
				ChangeState(W2EButtonStates.ENABLED);
				TrackStats(ZTrackConst.Genus.view.ToString());
			}
		} 

		private void SetMessageLabelText(string text)
		{
			if(messageLabel != null)
			{
				messageLabel.text = text;
			}
		}

		private void OnFeatureFailed()
		{
			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: OnFeatureInitialized - feature is null. Hiding the w2e button.", GetType().Name);

			TrackStats(ZTrackConst.Genus.failure.ToString());
			ChangeState(W2EButtonStates.HIDDEN);
		}

		private void RemoveHandlers()
		{
			// If the feature was never cached, for example when the object is destroyed before
			// initialization, there is nothing to unsubscribe.
			ZadeAdManager zadeAdManager = PokerApp.instance.features.GetCached<ZadeAdManager>();
			if (zadeAdManager != null)
			{
				zadeAdManager.OnVideoFinished -= VideoFinished;
			}
		}

		private void VideoFinished(bool didFailToLoad)
		{
			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: VideoFinished. DidFailToLoad={1}", GetType().Name, didFailToLoad);

			// A load failure always disables the button. A success checks again and enables the
			// button only if another rewarded ad can be shown.
			if (didFailToLoad)
			{
				Singleton<Log>.instance.Error("{0}: W2E video failed to load. Button will be disabled.", GetType().Name);
				ChangeState(W2EButtonStates.DISABLED);
			}
			else
			{
				ZadeAdManager zadeAdManager = PokerApp.instance.features.GetCached<ZadeAdManager>("feature.UnifiedClient.ZadeAdManager");
				if (zadeAdManager == null)
				{
					Singleton<Log>.instance.Error("{0}: Feature null when video finished. Button will be disabled.", GetType().Name);
					ChangeState(W2EButtonStates.DISABLED);
					return;
				}

				if (zadeAdManager.CanShowRewardedAd())
				{
					Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: VideoFinished - CanShowRewardedAd is still true. Enabling the button.", GetType().Name);
					ChangeState(W2EButtonStates.ENABLED);
				}
				else
				{
					ChangeState(W2EButtonStates.DISABLED);
				}
			}
		}

		private void ChangeState(W2EButtonStates state)
		{
			//Only process changed states
			if (currentButtonState != state)
			{
				currentButtonState = state;
				UpdateButtonState();
			}
		}

		private void UpdateButtonState()
		{
			Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "{0}: UpdateButtonState - New state is = {1}", GetType().Name, currentButtonState.ToString());

			switch (currentButtonState)
			{
				case W2EButtonStates.DISABLED:
					SetMessageLabelText(MessageLabelDisabledLocKey.ZLocalize());
					// The dimmed alpha marks the disabled look. ENABLED resets it to full alpha
					// and restores the label with the chip amount.
					w2eButton.disabledColor.a = 0.5f;
					w2eButton.isEnabled = false;
					gameObject.SetActive(true);
					break;
				case W2EButtonStates.ENABLED:
					SetMessageLabelText(MessageLabelLocKey.ZLocalize(formattedChipAmount));
					w2eButton.disabledColor.a = 1.0f;
					w2eButton.isEnabled = true;
					gameObject.SetActive(true);
					break;
				case W2EButtonStates.HIDDEN:
					// HIDDEN only deactivates the object and leaves the label and button as they
					// were. A later DISABLED or ENABLED sets both again and reactivates the
					// object.
					gameObject.SetActive(false);
					break;
			}
		}

		private void TrackStats(string genusValue)
		{
			// Stays 0 when there is no user or when the user data is not PokerUserData.
			long chipBalance = 0;

			User user = CasinoApp.instance.user;

			if (user != null && user.userData != null)
			{
				PokerUserData userData = user.userData as PokerUserData;
				if (userData != null)
				{
					chipBalance = userData.totalChips;
				}
			}

			// Both enum values are covered below, so this stays empty only for a value outside
			// ButtonLocation.
			string kingdomValue = string.Empty;

			if (buttonLocation == ButtonLocation.BUYPAGE)
			{
				kingdomValue = ZTrackConst.Kingdom.permanent_placement.ToString();
			}
			else if (buttonLocation == ButtonLocation.LOBBY)
			{
				kingdomValue = ZTrackConst.Kingdom.w2e_lobby_button.ToString();
			}

			// Reported as 0 when the feature is not cached, for example when OnFeatureFailed
			// tracks its failure before any manager exists.
			int chipCreditValue = 0;

			ZadeAdManager zadeAdManager = CasinoApp.instance.features.GetCached<ZadeAdManager>();
			if (zadeAdManager != null)
			{
				chipCreditValue = zadeAdManager.zadeFeatureData.w2EChipsPerView;
			}

			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
				ZTrackConst.Counter.watch_to_earn.ToString(),
				chipCreditValue,
				kingdomValue,
				ZTrackUtil.CurrentLocation(),
				ZTrackConst.Class.watch_to_earn_button.ToString(),
				ZTrackUtil.AppVersion(),
				genusValue,
				chipBalance
			);
		}
	}
}
