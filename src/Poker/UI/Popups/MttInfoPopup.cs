/*
 * Info popup for the MttFeature that holds back its display until that feature has loaded. Start
 * requests the feature, and the load callback copies the countdown, popup values and tracking
 * fields, shows the event page, and replays a display that came too early. The legal button swaps
 * to the rules page, and OnDestroy cancels a pending request.
 */
namespace Wellezo.Poker.UI.Popups
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Unity.UI;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.UI.Messaging;
	using Wellezo.Poker.Features.Mtt;

	public class MttInfoPopup : ZTrackMessagingPopup
	{
		[SerializeField] [RequireField]
		private CountdownLabel startTimeLabel;

		[RequireField] [SerializeField]
		private GameObject closeButton;

		[RequireField] [SerializeField]
		private GameObject eventContent;

		[RequireField] [SerializeField]
		private GameObject eventRulesContent;

		/// <summary>
		/// Set when OnDisplayed ran before the feature loaded, so the load callback knows to replay
		/// it.
		/// </summary>
		private bool requestInFlight = false;
		private bool featureInitialized = false;

		private ICancelable mttFeatureRequest = EmptyCancelable.Instance;
		
		public override void Start()
		{
			base.Start();
			mttFeatureRequest = CasinoApp.instance.features.Request<MttFeature>(OnMttFeatureLoaded, OnMttFeatureFailed);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			mttFeatureRequest.Cancel();
		}

		private void OnMttFeatureLoaded(MttFeature mttFeature)
		{
			// Set before the replay below so that the second OnDisplayed call passes its guard and
			// reaches base.OnDisplayed.
			featureInitialized = true;
			startTimeLabel.countdownTimeInSeconds = mttFeature.countdownTimeInSeconds;

			if (mttFeature.infoDictionary != null)
			{
				popupValues = mttFeature.infoDictionary;
				SetupUIFromPopupValues();
				// Start on the event page with the rules page hidden.
				ToggleContent(false);
			}

			family = mttFeature.tournamentId;
			zclass = ZTrackConst.Class.info_page.ToString();
			triggerPhylum = ZTrackConst.Phylum.mtt.ToString();

			if (requestInFlight)
			{
				OnDisplayed();
				requestInFlight = false;
			}
		}

		private void OnMttFeatureFailed()
		{
			Singleton<Log>.instance.Channel("Mtt", "Unable to load MttFeature in MttInfoPopup.");
			// requestInFlight is left as it is, so a held-back display is not replayed after a
			// failure.
			featureInitialized = false;
		}

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			// The popup requires MTT info in order to function
			// correctly, so make sure we successfully have MTT
			// info before calling base.
			if (!featureInitialized)
			{
				requestInFlight = true;
				return PopupDisplayedEventArgs.EmptyInstance;
			}

			requestInFlight = false;

			return base.OnDisplayed();
		}

		public void OnCloseButtonPressed()
		{
			base.OnDismissAction(closeButton);
			Dismiss();
		}

		public void OnLegalButtonPressed()
		{
			TrackAction(ZtrackGenusClick);
			ToggleContent(true);
		}

		private void ToggleContent(bool isAdditionalInfoEnabled)
		{
			eventContent.SetActive(!isAdditionalInfoEnabled);
			eventRulesContent.SetActive(isAdditionalInfoEnabled);
		}
	}
}
