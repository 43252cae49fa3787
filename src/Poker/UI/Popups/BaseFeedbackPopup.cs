/*
 * Shared base for rating feedback popups. On Start it disables the submit button and calls
 * NotifyDisplay. Subclasses decide how a rating is handled and tracked through the two abstract
 * methods. Callers set the popup and trigger ids, UpdateRatingValue stores the chosen rating, and
 * OnSubmit raises ratingSubmitted for listeners.
 */
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Message;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public abstract class BaseFeedbackPopup : Popup, IDelayDisplayRegistration
    {
        public delegate void RatingSubmittedHandler();

        public const string FeedBackGivenStorageKey = "FeedBackGiven";

        public event RatingSubmittedHandler ratingSubmitted;

        protected int popupId;
        protected int triggerId;
        protected int ratingThanks;

        [RequireField]
        public UIButton submitButton;
        protected int currentFeedbackRatingsIndex;

        protected abstract void HandleFeedback(int rating, string additionalFeedback);
        public abstract void TrackFeedback(string action, string countValue, string ratingValue, string additionalFeedbackText);

        public override void Start()
        {
            base.Start();        
            if (submitButton != null)
            {
                // Nothing in this class re-enables the button, so enabling it after a rating is
                // chosen falls to subclasses.
                submitButton.isEnabled = false;
            }

            NotifyDisplay();
        }

        public void SetPopupId(int popupId)
        {
            this.popupId = popupId;
        }

        public void SetTriggerId(int triggerId)
        {
            this.triggerId = triggerId;
        }

        /// <summary>
        /// Raises the rating submitted event.
        /// </summary>
        public virtual void OnSubmit()
        {
            // An event with no subscribers is null, so invoking it unchecked would throw.
            if (ratingSubmitted != null)
            {
                ratingSubmitted();
            }
        }

        public void FireViewStat()
        {
            // A view is reported with count "1" and empty rating and feedback text.
            TrackFeedback(ZTrackConst.Genus.view.ToString(), "1", string.Empty, string.Empty);
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public void OnCancelClick()
        {
            // The close is tracked before Dismiss, so the report is sent even though the popup is
            // going away.
            TrackFeedback(ZTrackConst.Family.close.ToString(), "1", string.Empty, string.Empty);
            Dismiss();
        }

        public virtual void UpdateRatingValue(int rating)
        {
            // The rating is stored as given, with no range check.
            currentFeedbackRatingsIndex = rating;
        }
    }
}
