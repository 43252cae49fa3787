using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.AdNetwork;
using Wellezo.Poker.StatTracking;
using UnityEngine;

namespace Wellezo.Poker.Unity.AdNetwork
{
    /// <summary>
    /// controls the Watch To Earn button that appears on the daily buy Page
    /// </summary>
    public class BuyPageW2EButtonController : Behavior
    {
        // the loc key to get the message text for the w2e button
        private const string MessageLabelLocKey = "w2e.buypage.claimChips";

        //the loc key for the messasge text for the disabled button state
        private const string MessageLabelDisabledLocKey = "w2e.buypage.claimChips.disabled";

        //the delay before the first video should play, to give tapjoy time to update and the button time to pop in
        private const int DelayBeforePlayingFirstVideo = 400;

        //the w2e button that we will enable or disable
        [SerializeField, RequireField]
        private UIButton w2eButton;

        //The label for the message that should be shown on the button
        [SerializeField, RequireField]
        private UILabel messageLabel;

        //The current state of the button
        private BuyPageButtonStates currentButtonState = BuyPageButtonStates.START;

        //The formatted chip amount that should be given passed to the "Chips" object in the message
        private string formattedChipAmount;

        public void Start()
        {
            //hide the button until we know for certain that its on the correct experiement and the appropriate state
            ChangeState(BuyPageButtonStates.HIDDEN);

            //get the ad network feature so we know what state the ads are in
            PokerApp.instance.features.Request<AdNetworkFeature>("feature.UnifiedClient.AdNetwork", OnFeatureInitialized, false);
        }

        public void OnDestroy()
        {
            //Remove the initialization handler
            PokerApp.instance.features.RemoveInitializationHandlerForFeature("feature.UnifiedClient.AdNetwork", OnFeatureInitialized);

            //remove listeners from the ad network feature
            RemoveHandlers();
        }

        public void ButtonPressed()
        {
            // The button is disabled before the popup loads, so a second press cannot open another
            // prompt. It stays disabled until an availability or video event re-enables it. If the
            // popup never loads, the button stays disabled for as long as this page is open.
            ChangeState(BuyPageButtonStates.DISABLED);
            Singleton<Log>.instance.Channel("AdNetwork", "{0}: Wath to earn button pressed.", this.GetType().Name);
            TrackStats(ZTrackConst.Genus.click.ToString());

            //Show the watch to earn popup
            Singleton<PopupFactory>.instance.OverlayPopupWithLoadingOverlay("WatchToEarnPrompt", OnPopupLoaded, true);
        }

        private void OnPopupLoaded(GameObject popup)
        {
            WatchToEarnPromptController promptController = popup.GetComponent<WatchToEarnPromptController>();
            if (promptController != null)
            {
                Singleton<Log>.instance.Channel("AdNetwork", "{0}: Watch to earn popup loaded.", this.GetType().Name);
                // These flags must be set here in the load callback, before the prompt's own
                // start-up logic reads them. The 400 ms delay gives Tapjoy time to update and lets
                // the button finish popping in.
                promptController.shouldPlayVideoOnLoad = true;
                promptController.canShowPopupFromAnyScreen = true;
                promptController.delayBeforeStartingFirstVideo = DelayBeforePlayingFirstVideo;
            }
            else
            {
                // Only the case where the prompt component is missing reaches here. If the popup
                // itself fails to load, this callback may never run.
                ChangeState(BuyPageButtonStates.DISABLED);
                TrackStats(ZTrackConst.Genus.failure.ToString());
            }
        }

        private void OnFeatureInitialized(Feature feature, string name, bool success)
        {
            AdNetworkFeature adNetworkFeature = feature as AdNetworkFeature;

            if (!success || adNetworkFeature == null)
            {
                Singleton<Log>.instance.Channel("AdNetwork", "{0}: OnFeatureInitialized - feature is null. Hiding the w2e button.", this.GetType().Name);
                TrackStats(ZTrackConst.Genus.failure.ToString());
                ChangeState(BuyPageButtonStates.HIDDEN);
                return;
            }

            if (!adNetworkFeature.shouldShowBuyPagePlacement)
            {
                Singleton<Log>.instance.Channel("AdNetwork", "{0}: OnFeatureInitialized - shouldShowBuyPagePlacement is false. You might not be in the experiment. Hiding the button.", this.GetType().Name);
                TrackStats(ZTrackConst.Genus.hidden.ToString());
                ChangeState(BuyPageButtonStates.HIDDEN);
                return;
            }

            // Eligible players who have no video or no views left still see the button, greyed
            // out, rather than having it hidden. In that case no handlers are added, so the button
            // will not re-enable during this page's lifetime.
            if (!adNetworkFeature.IsV4VCVideoAvailable() || adNetworkFeature.remainingViews < 1)
            {
                Singleton<Log>.instance.Channel("AdNetwork", "{0}: OnFeatureInitialized - Tapjoy has no content available or you have no views remaining. Disabling the button.", this.GetType().Name);
                TrackStats(ZTrackConst.Genus.disabled.ToString());
                ChangeState(BuyPageButtonStates.DISABLED);
                return;
            }

            //Add handlers
            AddHandlers();

            // get the formatted amount of chips that the player can win for display in the message
            formattedChipAmount = StringFormatUtility.FormatLongForDollarCurrency(adNetworkFeature.chipsPerView, true);

            //set the message label to the correct state
            messageLabel.text = MessageLabelLocKey.ZLocalize(formattedChipAmount);

            //rebuild the button state now that we know what state we are in
            ChangeState(BuyPageButtonStates.ENABLED);
            // The "view" event is logged only once the button is actually shown as clickable.
            TrackStats(ZTrackConst.Genus.view.ToString());
        }

        private void AddHandlers()
        {
            //get the adnetwork feature
            AdNetworkFeature adNetworkFeature = PokerApp.instance.features.GetLoadedFeature<AdNetworkFeature>("feature.UnifiedClient.AdNetwork");

            //remove all the existing handlers
            RemoveHandlers();

            if (adNetworkFeature != null)
            {
                //add the handler for knowing if the ad is available or not
                adNetworkFeature.OnAdAvailabilityChanged += VideoAvailabilityChanged;
                adNetworkFeature.OnVideoStarted += VideoStarted;
                adNetworkFeature.OnVideoFinished += VideoFinished;
            }
        }

        private void RemoveHandlers()
        {
            //get the adnetwork feature
            AdNetworkFeature adNetworkFeature = PokerApp.instance.features.GetLoadedFeature<AdNetworkFeature>("feature.UnifiedClient.AdNetwork");

            if (adNetworkFeature != null)
            {
                // remove the ad availability and video handlers
                adNetworkFeature.OnAdAvailabilityChanged -= VideoAvailabilityChanged;
                adNetworkFeature.OnVideoStarted -= VideoStarted;
                adNetworkFeature.OnVideoFinished -= VideoFinished;
            }
        }

        private void VideoAvailabilityChanged(bool isContentAvailable, string zoneId)
        {
            Singleton<Log>.instance.Channel("AdNetwork", "{0}: VideoAvailabilityChanged", this.GetType().Name);

            //get the feature
            AdNetworkFeature adNetworkFeature = PokerApp.instance.features.GetLoadedFeature<AdNetworkFeature>("feature.UnifiedClient.AdNetwork");

            //sanity
            if (adNetworkFeature == null)
            {
                Singleton<Log>.instance.Error("{0}: Feature null when VideoAvailabilityChanged. Button will be disabled.", this.GetType().Name);
                ChangeState(BuyPageButtonStates.DISABLED);
                return;
            }

            // Availability events give content status directly, but the remaining-views count is
            // still checked against the feature. This keeps the button disabled once the player's
            // views run out.
            if (isContentAvailable && adNetworkFeature.remainingViews > 0)
            {
                Singleton<Log>.instance.Channel("AdNetwork", "{0}: VideoAvailabilityChanged - Videos still available. Enabling the button.", this.GetType().Name);
                ChangeState(BuyPageButtonStates.ENABLED);
            }
            else
            {
                ChangeState(BuyPageButtonStates.DISABLED);
            }
        }

        private void VideoStarted()
        {
            Singleton<Log>.instance.Channel("AdNetwork", "{0}: VideoStarted", this.GetType().Name);
            // The button stays disabled while a video plays so that a second video cannot be
            // requested.
            ChangeState(BuyPageButtonStates.DISABLED);
        }

        private void VideoFinished(bool adWasShown)
        {
            Singleton<Log>.instance.Channel("AdNetwork", "{0}: VideoFinished", this.GetType().Name);

            //get the feature
            AdNetworkFeature adNetworkFeature = PokerApp.instance.features.GetLoadedFeature<AdNetworkFeature>("feature.UnifiedClient.AdNetwork");

            //sanity
            if (adNetworkFeature == null)
            {
                Singleton<Log>.instance.Error("{0}: Feature null when video finished. Button will be disabled.", this.GetType().Name);
                ChangeState(BuyPageButtonStates.DISABLED);
                return;
            }

            // A finished video may have used up the last view, so both the content and the view
            // count are checked again before re-enabling.
            if (adNetworkFeature.IsV4VCVideoAvailable() && adNetworkFeature.remainingViews > 0)
            {
                Singleton<Log>.instance.Channel("AdNetwork", "{0}: VideoFinished - Videos still available. Enabling the button.", this.GetType().Name);
                ChangeState(BuyPageButtonStates.ENABLED);
            }
            else
            {
                ChangeState(BuyPageButtonStates.DISABLED);
            }
        }

        private void ChangeState(BuyPageButtonStates state)
        {
            // Repeating the current state does nothing, so labels, colours and activation are only
            // reapplied on a real transition. Because the field starts at START, the HIDDEN set in
            // Start always applies and deactivates the object.
            if (currentButtonState != state)
            {
                currentButtonState = state;
                UpdateButtonState();
            }
        }

        private void UpdateButtonState()
        {
            Singleton<Log>.instance.Channel("AdNetwork", "{0}: UpdateButtonState - New state is = {1}", this.GetType().Name, currentButtonState.ToString());

            switch (currentButtonState)
            {
                case BuyPageButtonStates.DISABLED:
                    messageLabel.text = MessageLabelDisabledLocKey.ZLocalize();
                    // Disabled state uses half alpha for the greyed look. Enabled state restores
                    // it to 1.0 in the next case.
                    w2eButton.disabledColor.a = 0.5f;
                    w2eButton.isEnabled = false;
                    this.gameObject.SetActive(true);
                    break;
                case BuyPageButtonStates.ENABLED:
                    messageLabel.text = MessageLabelLocKey.ZLocalize(formattedChipAmount);
                    w2eButton.disabledColor.a = 1.0f;
                    w2eButton.isEnabled = true;
                    this.gameObject.SetActive(true);
                    break;
                case BuyPageButtonStates.HIDDEN:
                    //hide the buypage button by disabling it entirely
                    this.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        private void TrackStats(string genusValue)
        {
            // The chip count defaults to 0 when there is no user or the user data is not
            // PokerUserData, so the event is still sent.
            long currentChips = 0;

            User user = CasinoApp.instance.user;
            if (user != null && user.userData != null)
            {
                PokerUserData userData = user.userData as PokerUserData;
                if (userData != null)
                {
                    //get the players current chip amount
                    currentChips = userData.totalChips;
                }
            }

            // The counter's positional slots follow the ZTrack kingdom, phylum, class, family and
            // genus order. Here the genus carries the event type, such as click, view, hidden,
            // disabled or failure.
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
                ZTrackConst.Counter.watch_to_earn.ToString(), //counter
                formattedChipAmount, //amount
                ZTrackConst.Kingdom.permanent_placement.ToString(), //kingdom
                ZTrackUtil.CurrentLocation(), //phylum
                ZTrackConst.Class.watch_to_earn_button.ToString(),  //class
                ZTrackUtil.AppVersion(), // family
                genusValue,  // genus
                currentChips, //value
                null); //custom
        }

        /// <summary>
        /// used to track what state the rewarded video button on the buy page is in... this is analogous to the i2e button states, but i didn't want to retroactively change anything
        /// </summary>
        private enum BuyPageButtonStates
        {
            /// <summary>
            /// START exists only so that the first ChangeState call always differs from the current
            /// state and is applied.
            /// </summary>
            START, // this is the default state, which is neither HIDDEN, DISABLED or ENABLED
            HIDDEN,  // this means the buttons shouldn't be visible
            DISABLED, // the button should be visible but not clickable (i.e. when video is playing)
            ENABLED // the button should appear ready to be clicked
        }
    }
}
