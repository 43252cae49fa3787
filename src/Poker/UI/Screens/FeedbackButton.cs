using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;
using Wellezo.Poker.UI.Popups;
using Wellezo.Zdk;

using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	//
	// The feedback button component.  See comment in Awake for more information.
	//
	public class FeedbackButton : Behavior
	{
		/// <summary>
		/// Lever read in Start. It decides visibility when the legacy experience is off.
		/// </summary>
		public const string CanShowGiveFeedbackLeverName = "feature.UnifiedClient.CanShowGiveFeedback";
		private const string ShowLegacyFeedbackLeverName = "feature.UnifiedClient.ShowLegacyGiveFeedback";
		private const string ExperiementName = "Feedback_GiveFeedbackV2";
		private const string feedbackDestination = "Feedback";
		private bool isActive;
		private BaseFeedbackPopup feedbackPopup = null;
		private string popupName;
		private bool legacyExperienceLever;
		//
		// Awake
		//
		// Awake reads the lever that decides between the legacy and the current give feedback experience.
		// The legacy experience hides the button once feedback was given for this game version.
		// Otherwise the current feedback popup is used and Start decides visibility from its own lever.
		//
		public void Awake()
		{
			// The lever defaults to true, so the legacy experience is used unless the lever turns
			// it off.
			legacyExperienceLever = CasinoApp.instance.levers.Get<bool>(ShowLegacyFeedbackLeverName, true);
			if (legacyExperienceLever)
			{
				InitLegacyExperience();
			}
			else
			{
				popupName = FeedbackPopup.PopupName;
			}
		}
		private void InitLegacyExperience()
		{
			// The legacy button is hidden once the stored "FeedBackGiven" value equals the current
			// GameSkuVersion. A new version shows the button again. A null value means feedback
			// was never recorded.
			string legacyFeedbackGiven = LocalStorage.instance.GetString("FeedBackGiven");
			popupName = LegacyFeedbackPopup.PopupName;
			isActive = true;
			if (legacyFeedbackGiven != null && legacyFeedbackGiven == WellezoConstants.GameSkuVersion)
			{
				isActive = false;
			}
			SetActive(isActive);
		}
		public void Start()
		{
			//feedback button is currently based off a lever not an Optimizely experiment because we would like to enable it server side 
			//without any client version change
			if (!legacyExperienceLever)
			{
				// Defaults to false: the button is hidden unless the lever enables it.
				bool showFeedbackButton = CasinoApp.instance.levers.Get<bool>(FeedbackButton.CanShowGiveFeedbackLeverName, false);
				isActive = showFeedbackButton;
			}
			SetActive(isActive); 
			// Registered here and removed in OnDestroy, so the router opens the popup only while
			// this button exists.
			Singleton<PokerRouter>.instance.AddDestination(feedbackDestination, (destination, data) => ShowFeedbackPopup());
		}

		//
		// OnPress
		//
		// When the give feedback button is pressed, we try to create and show the give feedback popup.  Give feedback 
		// popup is subclassed here to FeedbackPopup so we can unregister the listeners when done
		//
		public void OnPress(bool isDown)
		{			
			// Acts only on release, and only while the touch is still on this button.
			if (!isDown && UICamera.currentTouch.current == gameObject)
			{
				ShowFeedbackPopup();
			}
		}

		private void ShowFeedbackPopup()
		{
				if (feedbackPopup == null)
				{
					PokerUserData userData = PokerApp.instance.user.userData as PokerUserData;

					string counter = ZTrackConst.Counter.lobby_button.ToString();
					string kingdom = ZTrackConst.Kingdom.feedback.ToString();
					// Level and milestone are sent empty when the user data is not PokerUserData.
					string level = (userData != null) ? userData.level.ToString() : string.Empty;
					string milestone = (userData != null) ? userData.totalChips.ToString() : string.Empty;
					string deviceInfoVersion = DeviceInfo.currentDevice.appVersion.ToString();
					string click = ZTrackConst.Genus.click.ToString();

					//Track feedback Lobby Click event in stat-a-tor
					Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
						counter: counter,
						kingdom: kingdom,
						subcat: level,
						milestone: milestone,
						family: deviceInfoVersion,
						genus: click
						);

					Singleton<PopupFactory>.instance.CreatePopup(popupName, delegate(GameObject feedbackObject)
					{
						// feedbackPopup is assigned only in this callback. The handler subscribed
						// here is removed in OnDestroy.
						feedbackPopup = feedbackObject.GetComponent<BaseFeedbackPopup>();
						if (feedbackPopup != null)
						{
							feedbackPopup.ratingSubmitted += OnRatingSubmitted;
							feedbackPopup.SetZTrackPhylum(ZTrackConst.Phylum.user.ToString());
						}
					});
				}
				else
				{
					// While a popup is held, a press dismisses it instead of opening another.
					feedbackPopup.Dismiss();
				}
		}
		//
		// OnDestroy
		//
		// If we were created, deregister our event handler so we don't crash all our apps
		public void OnDestroy()
		{
			Singleton<PokerRouter>.instance.RemoveDestination(feedbackDestination);
			if (feedbackPopup != null)
			{
				feedbackPopup.ratingSubmitted -= OnRatingSubmitted;
			}
		}

		//
		// OnRatingSubmitted
		//
		// Once the user has submitted feedback, set it to a deactivated state so they don't 
		// ever see it again
		//
		public void OnRatingSubmitted()
		{
			SetActive(false);
		}

		//
		// SetActive
		//
		// Sets the button state to either active or inactive
		//
		public void SetActive(bool isActive)
		{
			// Keeps the field matched to the GameObject's active state.
			this.isActive = isActive;
			gameObject.SetActive(this.isActive);
		}
	}
}
