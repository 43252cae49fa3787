/*
 * Drives a sweepstakes promotion popup that waits on an asynchronous feature request before it
 * shows anything. If the feature arrives and is active, setup copies its countdown and prize
 * values and registers a router destination for the rules link. It then starts two coroutines: one
 * counts the prize label up from zero and the other ticks a countdown that dismisses the popup at
 * the end. A failed or inactive feature sends a "fail" counter and dismisses at once. Every user
 * action and the view are reported through the same tracking counter helper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.Unity.Localization;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Sweepstakes;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.Popups {
    public class SweepstakesPopup : Popup {
        #region PopupFactory
        public const string PopupName = "Sweepstakes";
        #endregion PopupFactory

        #region BuyPageController

        public const string SweepstakesRulesDestinationKey = "SweepstakesRules";

        #endregion BuyPageController

        #region public_fields

        public UILabel countDownLabel = null;
        public UILabel prizeAmountLabel = null;
        public UIImageButton enterNowButton = null;
        public UIButton officialRulesButton = null;

        private SweepstakesFeature sweepstakesFeature = null;

        #endregion public_fields

        #region private_fields

        /// <summary>
        /// Starts at the feature's default prize and is replaced by the feature's value in setup,
        /// which runs before either coroutine starts.
        /// </summary>
        private long prizeAmount = SweepstakesFeature.DefaultPrizeAmount;
        /// <summary>
        /// Seconds left on the countdown, defaulting to one day. The CountDown coroutine decrements
        /// it in place.
        /// </summary>
        private long countDownTime = 86400;
        /// <summary>
        /// Number of steps in the prize count-up. AnimateChips decrements it as its loop counter,
        /// so the animation runs once per instance.
        /// </summary>
        private int AnimateChipsCount = 50;
        private const string CountDownMethodName = "CountDown";

        private string rulesUrl = "http://forums.example/showthread.php?1737587";
        /// <summary>
        /// Starts as a no-op cancelable, so OnDestroy can cancel it even when Start never issued a
        /// request.
        /// </summary>
        private ICancelable sweepstakesFeatureRequest = EmptyCancelable.Instance;

        #region ZTrack

        private const string ZtrackCounterFlow = "flow";
        private const string ZtrackKingdomPopupDialog = "popup_dialog";
        private const string ZtrackClassSweepStakes = "sweepstakes";
        private const string ZtrackGenusView = "view";
        private const string ZtrackGenusClose = "close";
        private const string ZtrackGenusClick = "click";
        private const string ZtrackGenusFail = "fail";

        #endregion ZTrack

        #endregion private_fields

        #region Unity

        public override void Start() {
            base.Start();
            
            CasinoApp app = CasinoApp.instance;

            // The popup's content is only set up in the success callback; until then, nothing is
            // displayed or animated.
            this.sweepstakesFeatureRequest = app.features.Request<SweepstakesFeature>(SweepstakesFeatureInitialized, SweepstakesFeatureFailed, false);
        }

        public override void OnDestroy() {
            base.OnDestroy();

            // Cancels the pending feature request so its callbacks are not acted on after the
            // popup is gone.
            this.sweepstakesFeatureRequest.Cancel();

            PokerRouter router = PokerRouter.instance;
            if (router != null) {
                // Undoes the destination registered in setup so the router keeps no handler for
                // this destroyed popup.
                router.RemoveDestination(SweepstakesRulesDestinationKey);
            }
            // Unity stops a coroutine by name only if it was started by that same string name,
            // which is why setup starts CountDown through the constant.
            this.StopCoroutine(CountDownMethodName);
        }

        private void TrackAction(string action) {
            // Every event uses the same flow, kingdom, phylum and class values; only the action
            // word passed in varies between view, close, click and fail.
            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomPopupDialog, GetZTrackPhylum(), ZtrackClassSweepStakes, null, action);
        }

        public void OnClose() {
            this.TrackAction(ZtrackGenusClose);
            this.Dismiss();
            this.StopCoroutine(CountDownMethodName);
        }

        public void OnEnterPressed() {
            this.TrackAction(ZtrackGenusClick);
            this.Dismiss();
            // Tells the buy page which feature sent the user there, using the same "sweepstakes"
            // class string as the tracking.
            Dictionary<string, object> data = new Dictionary<string, object>() { { "destinationRequestor", ZtrackClassSweepStakes } };
            PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(data));
        }

        protected override PopupDisplayedEventArgs OnDisplayed() {
            TrackAction(ZtrackGenusView);

            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed() {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        #endregion Unity

        #region WaitForCompleteActivation
        private void SweepstakesFeatureInitialized(SweepstakesFeature sweepstakesFeature) {
            this.sweepstakesFeature = sweepstakesFeature;
            // An inactive feature is treated like a failed request: a fail counter is sent and the
            // popup is dismissed without showing content.
            if (this.sweepstakesFeature.isActive) {
                this.setup();    
            } else {
                TrackAction(ZtrackGenusFail);
                this.Dismiss();
            }
        }

        private void SweepstakesFeatureFailed() {
            // Logs and tracks a fail, then dismisses. No countdown, prize or rules destination is set up.
            API.Log.Warning("Cannot get sweepstakes feature or valid data, not displaying popup");
            
            TrackAction(ZtrackGenusFail);
            this.Dismiss();
        }

        #endregion WaitForCompleteActivation

        #region private_methods

        private void setup() {
            Casino.Unity.Behavior.AssertTrue(this.sweepstakesFeature != null, "this.sweepstakesFeature was null", PopupName, "popup", "feature");
            this.countDownTime = this.sweepstakesFeature.countDownTime;
            this.prizeAmount = this.sweepstakesFeature.prizeAmount;
            PopupManager.instance.DisplayNextPopup();
            
            // setup out to rules url
            PokerRouter router = PokerRouter.instance;
            if (router != null) {
                // Opens the rules page in the external browser when something routes to the rules
                // destination, and logs an error instead if the URL is empty.
                router.AddDestination(SweepstakesRulesDestinationKey, delegate(string destination, object data) {
                    if (string.IsNullOrEmpty(rulesUrl)) {
                        API.Log.Error("No valid rules url has been specified!");
                        return;
                    }
                    Application.OpenURL(rulesUrl);
                });
            }
            
            if (this.prizeAmountLabel != null) {
                // Resets the label to the formatted value of zero so the count-up starts from
                // nothing.
                this.prizeAmountLabel.text = StringFormatUtility.FormatLongForDollarCurrency(0);;
            }
            // Unlike CountDown, this coroutine is not stopped by name anywhere, so it runs until
            // its loop ends.
            this.StartCoroutine("AnimateChips");
            this.StartCoroutine(CountDownMethodName);
        }

        /// <summary>
        /// Animates the chips counting up
        /// </summary>
        private IEnumerator AnimateChips() {
            // Integer step per frame; for example a prize of 1,000 with 50 steps gives 20 per
            // step. The remainder of the division shows from the first frame, because each frame
            // subtracts a whole multiple of the step from the full prize.
            long chipsIncrement = this.prizeAmount / this.AnimateChipsCount;
            while (this.AnimateChipsCount >= 0) {
                if (this.prizeAmountLabel != null) {
                    // Shows the prize minus the steps still remaining. With 1,000 and 20, this
                    // goes 0, 20, … 1,000 over 51 frames, about 2.5 seconds, and the last frame
                    // always shows the exact prize.
                    this.prizeAmountLabel.text = StringFormatUtility.FormatLongForDollarCurrency(this.prizeAmount - chipsIncrement * this.AnimateChipsCount);
                }
                this.AnimateChipsCount--;
                yield return new WaitForSeconds(0.05f);
            }
        }

        /// <summary>
        /// Handle countdown timer
        /// </summary>
        private IEnumerator CountDown() {
            while (this.countDownTime >= 0) {
                if (this.countDownLabel != null) {
                    // Shows the current value and then decrements it. Starting from 86,400, the
                    // label reads 86,400 down to 0, once per second.
                    this.countDownLabel.text = StringFormatUtility.FormatSecondsToCountDownTimer(this.countDownTime--);
                }
                yield return new WaitForSeconds(1f);
            }
            // Reached once the counter goes below zero, so the popup closes itself when the
            // countdown expires.
            this.Dismiss();
        }

        #endregion private_methods
    }
}
