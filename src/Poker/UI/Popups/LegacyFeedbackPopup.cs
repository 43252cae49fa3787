/*
 * Collects a numeric rating from a stepped slider and an optional category from a popup list, then
 * submits them as a tracking counter and shows a response banner. Start reads the slider's step
 * count, derives the step width and requests LegacyFeedbackFeature; when it arrives, its options
 * fill the category list. Each finished slider drag snaps the handle to a step, stores the step in
 * currentFeedbackRatingsIndex and enables submit. OnSubmit checks that index, tracks it with the
 * chosen category, shows the banner, records in local storage that feedback was given, sends an
 * accepted registration and dismisses.
 */
using Wellezo.Casino;
using Wellezo.Casino.Feedback;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Zdk;
using System.Collections.Generic;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.Popups
{
    public class LegacyFeedbackPopup : BaseFeedbackPopup
    {
        #region Constants
        public const string PopupName = "LegacyFeedbackPopup";
        public const string RatingLabelPromptForInputKey = "feedback.popup.rating.noratingprompt";
        /// <summary>
        /// Ratings of 4 or more get the thanks banner; anything lower gets the oh-no banner.
        /// </summary>
        protected const int ThanksRatingThresholdValue = 4;
        protected const string ZtrackClassFeedback = "feedback";
        public const string FeedbackBannerPopupName = "FeedbackBanner";
        public const string FeedbackBannerPostFeedbackLocKey = "feedback.banner.postFeedback";
        public const string FeedbackBannerThanksLocKey = "feedback.banner.postFeedbackThanks";
        public const string FeedbackBannerOhNoLocKey = "feedback.banner.postFeedbackOhNo";

    	private const string ResponseRes = "res";
        public const string FeedbackOptionsKey = "GetFeedbackOptionsResponse";
        #endregion //Constants

        /// <summary>
        /// Localized and shown in the category list before the player picks anything.
        /// </summary>
        private string DefaultCategoryKey = "feedback.additionalfeedback.label";

        /// <summary>
        /// Default used when the slider reports no steps of its own.
        /// </summary>
        protected int numberOfSteps = 6;

        /// <summary>
        /// Slider fraction covered by one step, set in Start.
        /// </summary>
        protected float stepRange;
        protected int ratingSliderValue;
        private CheckableDictionary feedbackCategories;
        /// <summary>
        /// Holds the option's description text, not its id; TrackFeedback maps it back to the id.
        /// </summary>
        private string categoryValue;

        [RequireField]
        public UIPopupList categoryPopupList;

        [RequireField]
        public UISlider ratingSlider;

        private LegacyFeedbackFeature feedbackFeature;
        /// <summary>
        /// Starts as the empty cancelable so OnDestroy can call Cancel even if Start never made a
        /// request.
        /// </summary>
        private ICancelable feedbackFeatureRequest = EmptyCancelable.Instance;

        public void Awake()
        {
            if (ratingSlider != null)
            {
                // Snapping runs only when a drag finishes, not on every value change.
                ratingSlider.onDragFinished += HandleSliderChange;
            }
        }

        public override void Start()
        {
            base.Start();

            categoryValue = string.Empty;
            if(ratingSlider != null)
            {
                if (ratingSlider.numberOfSteps > 0)
                {
                    numberOfSteps = ratingSlider.numberOfSteps;
                }
            }

            // With 6 steps this gives 0.2, so the steps sit at 0, 0.2, 0.4, 0.6, 0.8 and 1.0.
            stepRange = 1.0f / (numberOfSteps - 1);

            if (categoryPopupList != null)
            {
                EventDelegate.Add(categoryPopupList.onChange, OnCategoryChanged);
            }

            // The handle is kept so OnDestroy can cancel it.
            feedbackFeatureRequest = CasinoApp.instance.features.Request<LegacyFeedbackFeature>(OnFeatureInitialized);
        }

        public override void OnDestroy()
        {
            // Teardown undoes the Awake and Start subscriptions and cancels the feature request
            // before the base class cleans up.
            if (categoryPopupList != null)
            {
                EventDelegate.Remove(categoryPopupList.onChange, OnCategoryChanged);
            }
            if (ratingSlider != null)
            {
                ratingSlider.onDragFinished -= HandleSliderChange;
            }
            feedbackFeatureRequest.Cancel();

            base.OnDestroy();
        }

        protected void OnFeatureInitialized(LegacyFeedbackFeature feedbackFeature)
        {
            this.feedbackFeature = feedbackFeature;
            InitFromCategoriesData();
        }

        public override void OnSubmit()
        {
            if (ratingSlider == null)
            {
                Singleton<Log>.instance.Error("Unexpected null ratingSlider");
                Dismiss();
                return;
            }
            // An index of 0 or less means no step was chosen, so submit is disabled and nothing is
            // sent; an index past the last step is clamped, e.g. 6 with 6 steps becomes 5.
            int ratingsIndex = currentFeedbackRatingsIndex;
            if (ratingsIndex <= 0)
            {
                submitButton.isEnabled = false;
                return;
            }
            else if (ratingsIndex >= numberOfSteps)
            {
                ratingsIndex = numberOfSteps - 1;
            }

            HandleFeedback(ratingsIndex, categoryValue);
            // Stores the game version under the feedback-given key.
            LocalStorage.instance.SetString(FeedBackGivenStorageKey, WellezoConstants.GameSkuVersion);

            base.OnSubmit();

            // Reports acceptance using the popupId and triggerId held by the base popup.
            RegisterPopupDisplayedRequest request = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
            request.Send();

            Dismiss();
        }

        protected override void HandleFeedback(int rating, string additionalFeedbackId)
        {
            // This starting text is always replaced by one of the two branches below.
            string feedbackResponseString = FeedbackBannerPostFeedbackLocKey.ZLocalize();
            // The count is sent as "0" here; TrackFeedback swaps in the option's id when the
            // category matches a known option.
            TrackFeedback(ZTrackConst.Genus.submit.ToString(), "0", rating.ToString(), additionalFeedbackId);

            if (rating >= ThanksRatingThresholdValue)
            {
                feedbackResponseString = FeedbackBannerThanksLocKey.ZLocalize();
            }
            else
            {
                feedbackResponseString = FeedbackBannerOhNoLocKey.ZLocalize();
            }
            //Launch a banner with a message
            Singleton<PopupFactory>.instance.CreateBanner(FeedbackBannerPopupName,
                                              (popup) =>
                                              {
                                                  // The banner text is set in the creation callback,
                                                  // once the banner instance exists.
                                                  BannerPopup bannerPopup = popup.GetComponent<BannerPopup>();
                                                  bannerPopup.bodyLabel.text = feedbackResponseString;
                                              });
        }

        public void InitFromCategoriesData()
        {
            // Uses the feature's option list, so this must run only after OnFeatureInitialized has
            // stored the feature.
            categoryPopupList.value = DefaultCategoryKey.ZLocalize();

            CheckableList feedbackOptionList = feedbackFeature.feedBackOptionList;
            int length = feedbackOptionList.Count;
            // The list is pre-filled with one empty string per option so options can be written
            // straight into the slot named by their feedbackOrder; orders 2, 0, 1 fill slots 2, 0,
            // 1.
            List<string> stringOptions = new List<string>(length);
            for (int i = 0, n = stringOptions.Capacity; i < n; i++)
            {
                stringOptions.Add(string.Empty);
            }

            for (int i = 0; i < length; i++)
            {
                FeedbackOption option = feedbackOptionList.GetObject(i) as FeedbackOption;
                // Options whose order is past the end are dropped, and any slot no option claims
                // stays an empty entry.
                if (option != null && option.feedbackOrder < stringOptions.Capacity)
                {
                    stringOptions[option.feedbackOrder] = option.feedbackDescription;
                }
            }
            categoryPopupList.items = stringOptions;

            // Do this down here to avoid popList.value set firing onchange action
            categoryPopupList.onChange.Add(new EventDelegate(OnCategoryChanged));
        }

        private void OnCategoryChanged()
        {
            // Empty values are ignored, so picking an empty slot keeps the previous category.
            if (!string.IsNullOrEmpty(categoryPopupList.value))
            {
                categoryValue = categoryPopupList.value;
            }
        }

        public override void TrackFeedback(string action, string countValue, string ratingValue, string additionalFeedbackValue)
        {
            string counter = ZTrackConst.Counter.flow.ToString();
            string otherzid = ZTrackConst.Kingdom.popup_dialog.ToString();
            string attrsClass = ZtrackClassFeedback;
            string attrsFamily = ratingValue;
            string attrOther = action;
            string count = countValue;
            string attrsPhylum = GetZTrackPhylum();

            // Finds the option whose description equals the chosen category text and reports its
            // id as the count; with no match, no category or no feature the passed count stays.
            if (!string.IsNullOrEmpty(additionalFeedbackValue) && feedbackFeature != null)
            {
                CheckableList feedbackOptionList = feedbackFeature.feedBackOptionList;
                if (feedbackOptionList != null)
                {
                    for (int i = 0, n = feedbackOptionList.Count; i < n; i++)
                    {
                        FeedbackOption option = feedbackOptionList.GetObject(i) as FeedbackOption;
                        if (option != null && option.feedbackDescription == additionalFeedbackValue)
                        {
                            count = option.feedbackId;
                            break;
                        }
                    }
                }
            }
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, count, otherzid, attrsPhylum, attrsClass, attrsFamily, attrOther, null, null);
        }

        public void HandleSliderChange()
        {
            float value = 0f;
            // Guards the division; with a zero step width the value stays 0.
            if (stepRange > 0f)
            {
                value = ratingSlider.value / stepRange;
            }
            // With step width 0.2 a slider value of 0.65 gives 3.25, floored to 3; Max keeps the
            // index at least 1, so dragging to the far left still counts as step 1.
            currentFeedbackRatingsIndex = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.FloorToInt(value));

            // Step 3 maps back to 0.6, the position the handle snaps to.
            float newValue = currentFeedbackRatingsIndex * stepRange;
            //Need to snap to the value next frame because dragging the handle
            //kicks off a value change after this.
            CasinoUtility.InvokeOnNextFrame(this, () => ratingSlider.value = newValue);

            if (currentFeedbackRatingsIndex > 0)
            {
                submitButton.isEnabled = true;
            }
            else
            {
                submitButton.isEnabled = false;
            }
        }
    }
}
