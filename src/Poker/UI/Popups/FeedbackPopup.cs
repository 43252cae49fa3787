/*
 * Collects a heart rating from 0 to 5 plus optional text and submits it. UpdateRatingValue
 * refreshes the flavor label and enables submit only for ratings 1 to 5. Submitting tracks the
 * rating and text, sends the rating to the server, and switches straight to a thank-you state
 * without waiting for the reply. The reply, success or failure, turns off the give-feedback lever
 * and hides every active feedback button.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Feedback;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Poker.UI.Popups
{
	public class FeedbackPopup : BaseFeedbackPopup
	{
		public const string PopupName = "FeedbackPopup";
		public const string RatingKey = "rating";

		private const string HeartSliderFlavorText0Key = "feedbackV2.rating.heart0";
		private const string HeartSliderFlavorText1Key = "feedbackV2.rating.heart1";
		private const string HeartSliderFlavorText2Key = "feedbackV2.rating.heart2";
		private const string HeartSliderFlavorText3Key = "feedbackV2.rating.heart3";
		private const string HeartSliderFlavorText4Key = "feedbackV2.rating.heart4";
		private const string HeartSliderFlavorText5Key = "feedbackV2.rating.heart5";
		private const string ThankYouAnimName = "FeedbackNew_thanks";
		private const string OutAnimName = "FeedbackNew_out";
		protected const string ZtrackClassFeedback = "feedback2";

		[RequireField]
		public UIInput feedbackField;

		[RequireField]
		public UIButton cancelButton;

		[RequireField]
		public UILabel ratingLabel;
		[RequireField]
		public Animation popupAnimations;
		[RequireField]
		public GameObject mainContentObj;
		[RequireField]
		public GameObject confirmContentObj;

		public override void Start()
		{
			base.Start();
			// Starts on the zero-heart text, and the view stat fires once here.
			ratingLabel.text = HeartSliderFlavorText0Key.ZLocalize();

			FireViewStat();

			mainContentObj.SetActive(true);
			confirmContentObj.SetActive(false);
		}

		public override void UpdateRatingValue( int rating )
		{
			base.UpdateRatingValue( rating );
			HandleRatingChange();
		}

		/// <summary>
		/// Reads the index set by the base UpdateRatingValue, so it must run after that call. Cases
		/// 1 to 5 pick their own text. Zero, negatives and anything above 5 fall to the default,
		/// which shows the zero-heart text and disables submit.
		/// </summary>
		private void HandleRatingChange() 
		{
			submitButton.isEnabled = true;
			switch (currentFeedbackRatingsIndex)
			{
				case 1:
					ratingLabel.text = HeartSliderFlavorText1Key.ZLocalize();
					break;
				case 2:
					ratingLabel.text = HeartSliderFlavorText2Key.ZLocalize();
					break;
				case 3:
					ratingLabel.text = HeartSliderFlavorText3Key.ZLocalize();
					break;
				case 4:
					ratingLabel.text = HeartSliderFlavorText4Key.ZLocalize();
					break;
				case 5:
					ratingLabel.text = HeartSliderFlavorText5Key.ZLocalize();
					break;
				default:
					ratingLabel.text = HeartSliderFlavorText0Key.ZLocalize();
					submitButton.isEnabled = false;
					break;
			}
		}

		public override void OnSubmit()
		{
			// Blocks a submit with no rating even if the button was left enabled.
			if (currentFeedbackRatingsIndex <= 0)
			{
				submitButton.isEnabled = false;
				return;
			}

			base.OnSubmit();
			HandleFeedback(currentFeedbackRatingsIndex, feedbackField.value);
		}

		protected override void HandleFeedback(int rating, string additionalFeedback)
		{
			// The text feedback is tracked, but only the rating is sent in GiveFeedbackRequest.
			TrackFeedback(ZTrackConst.Genus.submit.ToString(), "0", rating.ToString(), additionalFeedback);
			GiveFeedbackRequest request = new GiveFeedbackRequest(rating);

			// The same handler is passed for both result callbacks, so the cleanup in
			// HandleResponse also runs on failure.
			request.Send(null, this.HandleResponse, this.HandleResponse);

			// Runs right after sending, before any response arrives.
			ShowThankYouState();
		}

        private void HandleResponse(AjaxResponse response)
        {
            if (!response.success)
            {
                Singleton<Log>.instance.Error("FeedbackPopup - Failed to store feedback rating. code={0}", response.code);
            }

            // Runs whether or not the request succeeded; only the log differs. Buttons that are
            // already inactive are skipped.
            CasinoApp.instance.levers.Set("feature.UnifiedClient.CanShowGiveFeedback", false);
            FeedbackButton[] feedbackButtons = FindObjectsOfType<FeedbackButton>();
            foreach (FeedbackButton feedbackButton in feedbackButtons)
            {
                if (feedbackButton != null && feedbackButton.gameObject.activeSelf)
                {
                    feedbackButton.SetActive(false);
                }
            }
        }

		private void ShowThankYouState()
		{
			// When the thank-you clip is missing, the panels are swapped directly instead.
			if(popupAnimations[ThankYouAnimName] != null)
			{
				popupAnimations.Play(ThankYouAnimName);
			}
			else
			{
				//Fail Safe
				mainContentObj.SetActive(false);
				confirmContentObj.SetActive(true);
			}
		}

		/// <summary>
		/// Dismisses only when the outro clip is missing; when the clip exists, this method leaves
		/// the popup open.
		/// </summary>
		public void OnOutroAnim()
		{
			if(popupAnimations[OutAnimName] == null)
			{
				Dismiss();
			}
		}

		/// <summary>
		/// The free-text feedback goes in the genus slot and the action in the final argument. The
		/// app version is sent as family and the rating as value.
		/// </summary>
		public override void TrackFeedback(string action, string countValue, string ratingValue, string additionalFeedbackText)
		{
			string counter = ZTrackConst.Counter.flow.ToString();
			string ztrackKingdom = ZTrackConst.Kingdom.popup_dialog.ToString();
			string ztrackClass = FeedbackPopup.ZtrackClassFeedback;
			string ztrackFamily = DeviceInfo.currentDevice.appVersion.ToString();
			string ztrackGenus = additionalFeedbackText;
			string value = ratingValue;
			string phylum = GetZTrackPhylum();
			string genus = action;

			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter,
			                                                   value,
			                                                   ztrackKingdom,
			                                                   phylum,
			                                                   ztrackClass,
			                                                   ztrackFamily,
			                                                   ztrackGenus,
			                                                   genus);
		}
	}
}
