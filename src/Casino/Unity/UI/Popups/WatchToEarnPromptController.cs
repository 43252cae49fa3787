/*
 * Drives a popup that offers the player chips for watching rewarded videos, moving through a small
 * state machine as ads are played and finish. Start asks the feature system for ZadeAdManager, and
 * the popup is hidden on first display until that request succeeds. OnFeatureInitialized then
 * checks eligibility, hooks the manager's OnVideoFinished event and shows the first-video prompt.
 * Each finished video routes through VideoFinished and CheckForNextVideo, which decide between
 * offering another video, reporting exhaustion or showing an error. Every state change goes
 * through ChangeState, which refreshes both the labels and the tracking classes on the two button
 * trackers, and OnDestroy undoes the event hooks, delayed calls and pending request.
 */
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Features.Zade;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Poker.UI.Tracking;
using Wellezo.Poker.UI.WatchToEarn;
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class WatchToEarnPromptController : Behavior
	{
		public const string Channel = "WatchToEarnPromptController";
		/// <summary>
		/// Phylum reported by TrackW2EControllerFailure when no AjaxMessagingManager is cached to
		/// supply the last trigger stat name.
		/// </summary>
		public const string DefaultZtrackPhylum = "app_entry";
		/// <summary>
		/// Sent as the value of every failure report, whatever the failure message was.
		/// </summary>
		public const string DefaultInputvalueForFailure = "internal_error";
		
		[RequireField]
		[SerializeField] private Popup popup;
		[RequireField]
		[SerializeField] private UILabel titleLabel;
		[RequireField]
		[SerializeField] private UILabel bodyLabel;
		[RequireField]
		[SerializeField] private UIButton watchButton;
		[SerializeField]
		[RequireField]
		private UILabel watchButtonLabel;
		[RequireField]
		[SerializeField] private GameObject spinner;
		[SerializeField]
		[RequireField]
		private GameObject closeButton;
		
		/// <summary>
		/// Starts as the empty cancelable rather than null, so OnDestroy can call Cancel even if
		/// Start never replaced it with a real request.
		/// </summary>
		private ICancelable zadeAdManagerRequest = EmptyCancelable.Instance;
		/// <summary>
		/// Only ever written through ChangeState, so the labels and click trackers stay in step
		/// with it.
		/// </summary>
		private VideoState controllerState;
		
		private const string W2EButtonLocKey = "watchToEarn.button";
		private const string FirstVideoTitleLocKey = "watchToEarn.initial.title";
		private const string FirstVideoBodyLocKey = "watchToEarn.initial.body";
		private const string NextVideoTitleLocKey = "watchToEarn.confirmation.title";
		private const string NextVideoBodyLocKey = "watchToEarn.confirmation.body";
		private const string ErrorTitleLocKey = "watchToEarn.error.title";
		private const string ErrorBodyLocKey = "watchToEarn.error.body";
		/// <summary>
		/// Same key string as NextVideoTitleLocKey, so the exhausted and no-content screens share
		/// their title with the next-video prompt.
		/// </summary>
		private const string ExhaustedTitleLocKey = "watchToEarn.confirmation.title";
		private const string ExhaustedBodyLocKey = "watchToEarn.confirmation.bodyWhenExhausted";
		private const string ExhaustedNoContentBodyLocKey = "watchToEarn.confirmation.bodyWhenNoContentAvailable";
		
		private ButtonClickTracker closeClickTracker;
		private ButtonClickTracker watchVideoClickTracker;
		private string ztrackPhylum;
		/// <summary>
		/// Set once from the feature data in OnFeatureInitialized, and used as the tracker value,
		/// the text in the prompts and the subcategory of the post-video view report.
		/// </summary>
		private int chipsPerView;
		
		public bool shouldPlayVideoOnLoad;
		public bool canShowPopupFromAnyScreen;
		/// <summary>
		/// Passed straight to CasinoUtility.InvokeAfterDelay before the first automatic
		/// WatchButtonClicked, so its unit is whatever that helper takes.
		/// </summary>
		public int delayBeforeStartingFirstVideo;
		
		/// <summary>
		/// Seconds left, since Update subtracts Time.deltaTime; the 5 is only the start value and
		/// is replaced by w2eTimeout each time a video finishes.
		/// </summary>
		private float countDownTime = 5f;
		
		/**
		 * The state of a controller. 
		 **/
		private enum VideoState
		{
			ReadyToPlayFirstVideo, //The state at the initialization
			VideoPlaying, //The video will be an interstitial or reward video but controller doesn't care which one.
			VideoFinished, //The reward video has completed successfully 
			ReadyToPlayNextVideo, //There are videos available to watch. We want the user to choose when to watch
			NoContentAvailable, //Timeout waiting for video availability callback
			VideosExhausted, //All videos have been played. We are done for today. 
			ErrorState //Some generic error. Gives the player the chance to leave the controller
		}
		private void Awake()
		{
			// Both trackers come from the button objects themselves; the assertion below flags a
			// prefab where either component is missing.
			closeClickTracker = closeButton.GetComponent<ButtonClickTracker>();
			watchVideoClickTracker = watchButton.GetComponent<ButtonClickTracker>();
			
			AssertTrue(closeClickTracker != null && watchVideoClickTracker != null, 
				"The buttons are missing ButtonClickTracker scripts");
		}
		
		private void Start()
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: Start");
			// The callbacks arrive later, and the returned handle is kept so OnDestroy can cancel
			// a request that has not completed yet.
			zadeAdManagerRequest = PokerApp.instance.features.Request<ZadeAdManager>(OnFeatureInitialized, OnFeatureFailed);
			InitTracking();
			
			//No need to display popup until video is ready to play
			popup.displayed += OnDisplayed;
		}
		
		/// <summary>
		/// Public because it is Unity's destroy message, and it must tear down everything Start and
		/// OnFeatureInitialized set up, because the ad manager outlives this popup.
		/// </summary>
		public void OnDestroy()
		{
			if(popup != null)
			{
				popup.displayed -= OnDisplayed;
			}
			//Cancel the time we set for no content in the update state
			CasinoUtility.CancelInvokeByRequester(gameObject);
			
			//Make sure we aren't listening to events
			ZadeAdManager manager = Wellezo.Poker.PokerApp.instance.features.GetCached<ZadeAdManager>();
			// The manager may never have been created if the feature request failed or is still
			// pending, so there is nothing to unhook then.
			if (manager != null)
			{
				manager.OnVideoFinished -= VideoFinished;
				manager.DisposeRewardedAdSlot();
			}
			zadeAdManagerRequest.Cancel();
		}
		
		/// <summary>
		/// Reads the phylum once at start and copies it into both click trackers and the field that
		/// TrackPopup uses; on failure the field and trackers keep their previous values.
		/// </summary>
		private void InitTracking()
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: InitTracking");
			
			AjaxMessagingManager messagingManager = PokerApp.instance.features.GetCached<AjaxMessagingManager>();
			
			//zTrack
			if (messagingManager == null)
			{
				string zTrackError = "WatchToEarnPromptController: MessagingManager null in InitTracking";
				Singleton<Log>.instance.Error(zTrackError);
				
				TrackW2EControllerFailure(zTrackError);
				
				return;
			}
			
			ztrackPhylum = messagingManager.GetLastTriggerStatName();
			closeClickTracker.phylum = ztrackPhylum;
			watchVideoClickTracker.phylum = ztrackPhylum;
		}
		
		/// <summary>
		/// Hides the popup on its first display until the ad feature is ready, then removes itself
		/// so later displays are not affected.
		/// </summary>
		private void OnDisplayed(Popup sender, PopupDisplayedEventArgs e)
		{
			popup.Disable();
			popup.displayed -= OnDisplayed;
		}
		
		/// <summary>
		/// Runs once the feature request succeeds, and dismisses the popup instead of showing it
		/// when the player cannot get a rewarded ad or, unless canShowPopupFromAnyScreen is set, is
		/// not on the LobbyScreen.
		/// </summary>
		private void OnFeatureInitialized(ZadeAdManager zadeAdManager)
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: OnFeatureInitialized - start");
			
			//make sure they can actually watch a video
			if(zadeAdManager.CanShowRewardedAd() == false)
			{
				Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: OnFeatureInitialized - CanShowRewardedAd returned false --dismissing");
				popup.Dismiss();
				return;
			}
			else if(canShowPopupFromAnyScreen == false && BehaviorSingleton<ScreenManager>.instance.GetCurrentScreen() != "LobbyScreen")
			{
				TrackW2EControllerFailure("WatchToEarnPromptController:: Not in Lobby --dismissing.");
				popup.Dismiss();
				return;
			}
			
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: Setting videoFinished callback.");
			// Removing before adding keeps this handler subscribed at most once, so a repeated
			// initialization does not make VideoFinished run twice per video.
			zadeAdManager.OnVideoFinished -= VideoFinished;
			zadeAdManager.OnVideoFinished += VideoFinished;
			
			if(zadeAdManager.rewardedAd == null)
			{
				Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: rewardedAd is null, Precaching a new rewarded ad");
				zadeAdManager.PrecacheNewRewardedAd();
			}
			
			// For example, a w2EChipsPerView of 500 gives both trackers the value "500" before the
			// first state change sets their classes.
			chipsPerView = zadeAdManager.zadeFeatureData.w2EChipsPerView;
			closeClickTracker.value = chipsPerView.ToString();
			watchVideoClickTracker.value = chipsPerView.ToString();
			
			ChangeState(VideoState.ReadyToPlayFirstVideo);
			
			//Need to explicitly call display in the case of attaching this atop an existing popup
			popup.displayed -= OnDisplayed;
			if(popup.isDisplaying == false)
			{
				popup.Display();
			}
			
			//zTrack
			TrackPopup(string.Empty, ZTrackConst.Class.w2e_dialog.ToString());
			
			if(shouldPlayVideoOnLoad)
			{
				Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: shouldPlayVideoOnLoad. Setting state to video playing");
				
				//Setting the controller state to playing before animation starts to reduce animation flicker on first play
				ChangeState(VideoState.VideoPlaying);
				
				//After the delay, play the "watch to earn" video after the delay of the tutorial
				CasinoUtility.InvokeAfterDelay(gameObject, delayBeforeStartingFirstVideo, () => {
					WatchButtonClicked();
				});
			}
		}
		
		private void OnFeatureFailed()
		{
			string errorMsg = "WatchToEarnPromptController: Could not load ZadeAdManager";
			Singleton<Log>.instance.Error(errorMsg);
			popup.Dismiss();
		}
		
		/// <summary>
		/// Handler for the manager's OnVideoFinished event; a load failure goes straight to the
		/// error screen, and otherwise a view with the chip count is reported before the next-video
		/// check.
		/// </summary>
		private void VideoFinished(bool didFailToLoad)
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: VideoFinished called. didFailToLoad={0}", didFailToLoad);
			
			if(didFailToLoad)
			{
				ChangeState(VideoState.ErrorState);
				return;
			}
			
			ZadeAdManager zadeAdManager = Wellezo.Poker.PokerApp.instance.features.GetCached<ZadeAdManager>();
			
			if(zadeAdManager == null)
			{
				string errorMsg = "WatchToEarnPromptController: Feature null when video finished. Switching to error state.";
				Singleton<Log>.instance.Error(errorMsg);
				TrackW2EControllerFailure(errorMsg);
				
				ChangeState(VideoState.ErrorState);
				return;
			}
			
			TrackPopup(chipsPerView.ToString(), ZTrackConst.Class.w2e_dialog.ToString());
			ChangeState(VideoState.VideoFinished);
			
			// Arms the countdown that Update runs while the state stays VideoFinished, measured
			// from this point.
			countDownTime = zadeAdManager.zadeFeatureData.w2eTimeout;
			// Runs at once, so in most cases the state leaves VideoFinished in this same call,
			// unless an earlier handler has already moved it.
			CheckForNextVideo();
		}
		
		/// <summary>
		/// Acts only while the state is VideoFinished, so a late call after the player has moved on
		/// to another state does nothing.
		/// </summary>
		private void CheckForNextVideo()
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: controllerState = {0}", controllerState);
			
			if(controllerState != VideoState.VideoFinished)
			{
				return;
			}
			
			ZadeAdManager zadeAdManager = PokerApp.instance.features.GetCached<ZadeAdManager>();
			
			if(zadeAdManager == null)
			{
				string errorMsg = "WatchToEarnPromptController: Feature null on VideoAvailabilityChanged";
				Singleton<Log>.instance.Error(errorMsg);
				TrackW2EControllerFailure(errorMsg);
				
				ChangeState(VideoState.ErrorState);
				return;
			}
			
			if(zadeAdManager.CanShowRewardedAd() == false)
			{
				Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: CanShowRewardedAd is false. Setting state to exhausted.");
				ChangeState(VideoState.VideosExhausted);
				return;
			}
			else
			{
				// The next ad is precached here so the watch button shown by ReadyToPlayNextVideo
				// has an ad to play.
				if(zadeAdManager.rewardedAd == null)
				{
					Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: Rewarded ad is null. Precaching a new rewarded ad");
					zadeAdManager.PrecacheNewRewardedAd();
				}
				
				Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: Changing state to ReadyToPlayNextVideo");
				ChangeState(VideoState.ReadyToPlayNextVideo);
			}
			
		}
		
		private void ChangeState(VideoState state)
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: setting state to={0}", state);
			controllerState = state;
			UpdateControlState();
		}
		
		/*
		 * Changes text and button based on controller state
		 * We call this rather than being through NGUI state machine to change text for first
		 * and second plays
		 */
		private void UpdateControlState()
		{
			// Tracker classes are updated first, so a click in the new state is reported under the
			// class for that state.
			UpdateClickTrackerScripts();
			
			string chipsPerViewText = StringFormatUtility.FormatLongForDollarCurrency(chipsPerView);
			
			switch(controllerState)
			{
				case VideoState.ReadyToPlayFirstVideo:
				{
					titleLabel.text = FirstVideoTitleLocKey.ZLocalize();
					bodyLabel.text = FirstVideoBodyLocKey.ZLocalize(chipsPerViewText);
					
					watchButton.gameObject.SetActive(true);
					spinner.SetActive(false);
					watchButtonLabel.text = W2EButtonLocKey.ZLocalize();
				
					break;
				}
				
				case VideoState.VideoPlaying:
				{
					titleLabel.text = string.Empty;
					bodyLabel.text = string.Empty;
					
					watchButton.gameObject.SetActive(false);
					spinner.SetActive(true);
					
					break;
				}
				
				// Labels are left as they are, which after VideoPlaying means they are still empty
				// while the spinner shows.
				case VideoState.VideoFinished:
				{
					watchButton.gameObject.SetActive(false);
					spinner.SetActive(true);
					
					break;
				}
				
				case VideoState.ReadyToPlayNextVideo:
				{
					titleLabel.text = NextVideoTitleLocKey.ZLocalize(chipsPerViewText);
					bodyLabel.text = NextVideoBodyLocKey.ZLocalize();
					
					watchButton.gameObject.SetActive(true);
					spinner.SetActive(false);
					watchButtonLabel.text = W2EButtonLocKey.ZLocalize();
					
					break;
				}
				
				case VideoState.ErrorState:
				{
					titleLabel.text = ErrorTitleLocKey.ZLocalize();
					bodyLabel.text = ErrorBodyLocKey.ZLocalize();
					
					spinner.SetActive(false);
					watchButton.gameObject.SetActive(false);
					
					break;
				}
				
				case VideoState.NoContentAvailable:
				{
					titleLabel.text = ExhaustedTitleLocKey.ZLocalize(chipsPerViewText);
					bodyLabel.text = ExhaustedNoContentBodyLocKey.ZLocalize();
					
					spinner.SetActive(false);
					watchButton.gameObject.SetActive(false);
					
					break;
				}
				
				case VideoState.VideosExhausted:
				{
					titleLabel.text = ExhaustedTitleLocKey.ZLocalize(chipsPerViewText);
					bodyLabel.text = ExhaustedBodyLocKey.ZLocalize();
					
					watchButton.gameObject.SetActive(false);
					spinner.SetActive(false);
					
					break;
				}
				
				default:
				{
					break;
				}
			}
		}
		
		/**
		 * Called from the editor
		 **/
		public void WatchButtonClicked()
		{
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: WatchButtonClicked");
			ZadeAdManager zadeAdManager = PokerApp.instance.features.GetCached<ZadeAdManager>();
			
			if(zadeAdManager == null)
			{
				Singleton<Log>.instance.Error("WatchToEarnPromptController: Feature null when watch video button is clicked");
				ChangeState(VideoState.ErrorState);
				return;
			}
			
			ChangeState(VideoState.VideoPlaying);
			Singleton<Log>.instance.Channel(Channel, "WatchToEarnPromptController: Calling ShowRewardedAd in WatchButtonClicked");
			zadeAdManager.ShowRewardedAd();
		}
		
		/// <summary>
		/// Records a view of the popup under the phylum read in InitTracking; the first display
		/// passes an empty value, and later views pass the chip count.
		/// </summary>
		private void TrackPopup(string inputValue, string className)
		{
			ZTrackPhpWrapper.instance.AppendCounter(
				       counter: ZTrackConst.Counter.flow.ToString(),
				       subcat: inputValue,
				       kingdom: ZTrackConst.Kingdom.popup_dialog.ToString(),
				       phylum: ztrackPhylum,
				       zClass: className,
				       family: string.Empty,
				       genus: ZTrackConst.Genus.view.ToString());
		}
		
		//Dynamically updates the reporting classes for the close and view video buttons
		private void UpdateClickTrackerScripts()
		{
			// VideoPlaying, NoContentAvailable and ErrorState fall to the default, so the trackers
			// keep whatever classes the previous state set.
			switch(controllerState)
			{
				case VideoState.ReadyToPlayFirstVideo:
				{
					closeClickTracker.classValue = ZTrackConst.Class.w2e_dialog.ToString();
					watchVideoClickTracker.classValue = ZTrackConst.Class.w2e_dialog.ToString();
					break;
				}
				
				case VideoState.VideoFinished:
				case VideoState.ReadyToPlayNextVideo:
				case VideoState.VideosExhausted:
				{
					closeClickTracker.classValue = ZTrackConst.Class.w2e_confirmation.ToString();
					watchVideoClickTracker.classValue = ZTrackConst.Class.w2e_watch_again.ToString();
					break;
				}
				
				default:
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// Reads the phylum again rather than using the field, so it also works when called from
		/// InitTracking before the field is set; the message becomes the family, with an empty
		/// family for a null message.
		/// </summary>
		private void TrackW2EControllerFailure(string failureMessage)
		{
			//positioned as "unknown" in internal_controller space
			AjaxMessagingManager messagingManager = PokerApp.instance.features.GetCached<AjaxMessagingManager>();
			string ztrackPhylum = DefaultZtrackPhylum;
			string fam = string.Empty;
			
			if(messagingManager != null)
			{
				ztrackPhylum = messagingManager.GetLastTriggerStatName();
			}
			
			if(failureMessage != null)
			{
				fam = failureMessage;
			}
			
			new ZTrackReport()
				.Counter(ZTrackConst.Counter.flow)
				.Kingdom(ZTrackConst.Kingdom.popup_dialog)
				.Phylum(ztrackPhylum)
				.Class(ZTrackConst.Class.w2e_fail)
				.Family(fam)
				.Genus(ZTrackConst.Genus.fail)
				.Value(DefaultInputvalueForFailure)
				.Report();
		}
		
		/// <summary>
		/// Counts down only while the state is VideoFinished; for example, with w2eTimeout at 10
		/// and frames of about 0.016 seconds, roughly 600 frames pass before NoContentAvailable is
		/// set.
		/// </summary>
		void Update()
		{
			if(controllerState == VideoState.VideoFinished)
			{
				if(countDownTime <= 0)
				{
					ChangeState(VideoState.NoContentAvailable);
				}
				else
				{
					countDownTime -= Time.deltaTime;
				}
			}
		}
	}
}
