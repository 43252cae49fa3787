using DarkTonic.MasterAudio;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.Audio;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Auth;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LuckyBonus;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.UI;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    /// <summary>
    /// Lucky Bonus View of the game.
    /// </summary>
    [RequireComponent(typeof(LuckyBonusCustomLoad))]
    public class LuckyBonusView : Popup
    {
        public const string RemainingSpins = "remainingLuckyBonusSpins";
        public const string FreeSpinReadyBannerKey = "slots.free_spin.ready";
        public const string GoodLuckyBannerKey = "slots.good_luck";
        public const string WinUpToBannerKey = "slots.win.450";
        public const string PayTablePopupName = "LuckyBonusPaytable";
        public const string WinStateAudio = "reel_stop";
        public const string ReelSpinningAudio = "reel_spin";

        [SerializeField]
        public SlotsReelContainer reelContainer;

        /// <summary>
        /// Normal Lucky Bonus Area
        /// </summary>
        [RequireField]
        [SerializeField]
        private GameObject normalBackground;

        [RequireField]
        [SerializeField]
        private GameObject normalUIOverlay;

        /// <summary>
        /// Mega Lucky Bonus Area
        /// </summary>
        [RequireField]
        [SerializeField]
        private GameObject megaBackground;

        [RequireField]
        [SerializeField]
        private GameObject megaUIOverlay;

        [RequireField]
        [SerializeField]
        private GameObject megaLuckyBonus;

        /// <summary>
        /// Hide buttons that power show specific things for normal vs megaLB.
        /// </summary>
        [SerializeField]
        [RequireField]
        private GameObject buyMoreButton;

        [RequireField]
        [SerializeField]
        private GameObject payTableButton;
        
        [RequireField]
        [SerializeField]
        private GameObject marqueeVfx;

        [RequireField]
        [SerializeField]
        protected GameObject multiplierGameObject;

        private SlotMachineInfo machineInfo;

        protected ILuckyBonusPopupContent popupContent;
        public ILuckyBonusStatTracker statTracker;
        public delegate void LuckyBonusPopupLoadedHandler(LuckyBonusView luckyBonus);
        public event LuckyBonusPopupLoadedHandler luckyBonusPopupLoaded;

        public int SlotSpinTimeInMilliSeconds = 3000;
        [SerializeField]
        public long delayBetweenEachReelStoppingInMilliseconds = 500;
        public float ReelDelayTimeFloat = .5f;
        public int ReelOffset = -1; // how far past the top symbol should the reel go?
        public int winAnimationDelayInMilliseconds = 600; // et a delay for sparkles, win labels into view etc. to happen as machine stops
        public delegate void LuckyBonusDimissedHandler();
        public event LuckyBonusDimissedHandler OnLuckyBonusDismissed;
        /// <summary>
        /// Raised with isMega when any lucky bonus popup is dismissed, for listeners that hold no
        /// view (W2eManager).
        /// </summary>
        public static event System.Action<bool> AnyLuckyBonusDismissed;

        /// <summary>
        /// Workaround to maintain state for clicking of the pay table button since Underlying games are singletons. 
        /// </summary>
        public bool isMega { get; private set; }

        public override void OnDestroy()
        {
            base.OnDestroy();

            /// Removes the event handler assigned inside Setup()
            if (reelContainer != null)
            {
                reelContainer.reelContainerLoaded -= OnReelContainerLoaded;
            }

            // Cancel any outstanding asset requests (only do this if BSM instance still lives, or you'll
            // end up accidentally creating a new one during app shutdown).
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
            }

            // Drops callbacks queued with this view as requester, such as the delayed win sound in
            // SpinSuccess, so none of them run after the popup is gone.
            CasinoUtility.CancelInvokeByRequester(this);
        }

        /// <summary>
        /// Create Reel Elements and set up popup content.
        /// </summary>
        /// <param name="slotMachineInfo"></param>
        /// <param name="popupContent"></param>
        /// <param name="statTracker"></param>
        public void Setup(SlotMachineInfo slotMachineInfo,     ILuckyBonusPopupContent popupContent, ILuckyBonusStatTracker statTracker)
        {
            this.statTracker = statTracker;
            machineInfo = slotMachineInfo;
            LuckyBonusFeature lbFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();

            this.popupContent = popupContent;

            if (reelContainer != null)
            {
                // Removing before adding stops repeated Setup calls from attaching the handler
                // twice. Removing a handler that isn't attached does nothing.
                reelContainer.reelContainerLoaded -= OnReelContainerLoaded; // this is for the MegaLuckyBonusController to stop infinite scroll
                reelContainer.reelContainerLoaded += OnReelContainerLoaded;
                // The handler is attached first, so a load event raised while the machine info is
                // being set still arrives.
                reelContainer.SetMachineInfo(machineInfo);
                
            }
            else
            {
                Singleton<Log>.instance.Warning("LuckyBonusReelContainer is null! Please set it");
            }

            if (lbFeature != null)
            {
                // Without basic backend data there is no valid content to show, so the popup
                // closes at once and skips content setup.
                if (!lbFeature.hasReceivedBasicData)
                {
                    Singleton<Log>.instance.Error("Did not receive basic Lucky Bonus data from backend endpoint!");
                    Dismiss();
                    return;
                }
            }
            else
            {
                Singleton<Log>.instance.Error("Failed to load LuckyBonus feature.");
                Dismiss();
            }

            bool didAssignPopupContent = this.popupContent.InitializeContent();
            // Labels follow the current mode even if initialization failed. isMega is false here
            // unless a mega transition has already run.
            this.popupContent.SetGoldModeLabels(isMega); // ensure proper labels are displayed and don't let new ftue users see gibberish.

            if (!didAssignPopupContent)
            {
                Singleton<Log>.instance.Error("Unable to intitialize popup content. Dismissing popup.");
                Dismiss();
            }
        }

        // MARK: - Normal Lucky Bonus Methods

        public void TransitionToNormalDisplay()
        {
            // isMega is set before the labels refresh so they get the new mode. Stat tracking and
            // ShouldDisplayMegaLuckyBonus also read it.
            isMega = false;
            normalBackground.SetActive(true);
            normalUIOverlay.SetActive(true);
            // The multiplier stays hidden until SpinSuccess shows it.
            multiplierGameObject.SetActive(false);

            megaBackground.SetActive(false);
            megaUIOverlay.SetActive(false);
            if (popupContent != null)
            {
                popupContent.SetGoldModeLabels(isMega);
            }
        }

        // MARK: - Mega Lucky Bonus Methods
        public void TransitionToMegaDisplay()
        {
            isMega = true;
            megaLuckyBonus.SetActive(true);
            megaBackground.SetActive(true);
            megaUIOverlay.SetActive(true);

            // Only this method switches these buttons on, and returning to normal display leaves
            // them active.
            buyMoreButton.SetActive(true);
            payTableButton.SetActive(true);

            multiplierGameObject.SetActive(false);

            if (popupContent != null)
            {
                popupContent.SetGoldModeLabels(isMega);
            }
        }

        // MARK: - Label Setters/Getters

        /// <summary>
        /// called by Good Luck! (LuckyBonusController) and Clicking the spin button.
        /// </summary>
        /// <param name="textToDisplay">Text to display.</param>
        public void SetPopupGoldLabelText(string textToDisplay)
        {
            // Does nothing before Setup has assigned popup content.
            if (popupContent != null && popupContent.goldLabel.text != null)
            {
                popupContent.goldLabel.text = textToDisplay;
            }
        }

        /// <summary>
        /// Returns the text of the popup's gold label.
        /// </summary>
        public string GetPopupText()
        {
            // Requires Setup to have run, since popupContent is null before it.
            return popupContent.goldLabel.text;
        }

        /// <summary>
        /// Can be overridden by subclasses that need to update additional marquee elements.
        /// </summary>
        /// <param name="active"></param>
        public virtual void SetMarqueeVfxActive(bool active)
        {
            marqueeVfx.SetActive(active);
        }

        // MARK: - Button Action Responses

        protected override PopupDismissedEventArgs OnDismissed()
        {
            LuckyBonusFeature lbFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
            if (lbFeature != null)
            {
                lbFeature.luckyBonusOnFailurePopup -= new LuckyBonusFeature.LuckyBonusFailurePopupHandler(this.DisplayPaytableError);
            }

            if (OnLuckyBonusDismissed != null)
            {
                OnLuckyBonusDismissed();
            }
            if (AnyLuckyBonusDismissed != null)
            {
                AnyLuckyBonusDismissed(isMega);
            }

            return PopupDismissedEventArgs.EmptyInstance;
        }

        public void SwitchedToMegaLuckyBonus()
        {
            statTracker.TrackMegaLuckyBonusSwitch();
        }

        // MARK: - Delegate

        public void UpdateGoldLabelAfterPurchase()
        {
            User currentUser = CasinoApp.instance.user;
            Behavior.AssertTrue(currentUser != null, "CasinoApp.instance.user was null", new object[] { "LuckyBonus", "popup" });

            PokerUserData userData = currentUser.userData as PokerUserData;
            Behavior.AssertTrue(userData != null, "PokerUserData was null", new object[] { "LuckyBonus", "popup" });

            // Shows the user's current gold balance after a purchase. Both lookups are asserted
            // non-null first.
            popupContent.goldLabel.text = userData.gold.ToString();
        }

        // MARK: - Delegate and Event Handlers


        /// <summary>
        /// Event Handler. Set in this.Setup().
        /// </summary>
        private void OnReelContainerLoaded(SlotsReelContainer reelContainer)
        {
            // One-shot: unsubscribing here stops later load events from raising
            // luckyBonusPopupLoaded again. Setup attaches it anew.
            reelContainer.reelContainerLoaded -= OnReelContainerLoaded;

            if (luckyBonusPopupLoaded != null)
            {
                luckyBonusPopupLoaded(this);
            }
        }

        public void OnSpin(bool failedZTrack, string lastGoldAmount)
        {
            statTracker.TrackSpin(isMega, lastGoldAmount, failedZTrack);
            // The gold label doubles as the banner and shows the localized good-luck text while
            // the reels spin.
            SetPopupGoldLabelText(GoodLuckyBannerKey.ZLocalize());

            //Spin the machine
            reelContainer.SpinMachine();
            // The delayed callback in SpinSuccess fades this loop out.
            MasterAudio.PlaySoundAndForget(ReelSpinningAudio);
        }

        public void SpinFailure()
        {
            // The reels stop before the error popup opens, so they don't keep spinning behind it.
            reelContainer.StopMachine(ReelDelayTimeFloat);
            MasterAudio.FadeOutAllOfSound(ReelSpinningAudio, 0.5f);
            PopupFactory.instance.CreateOneButtonPopup("slots.error.title".ZLocalize(), "slots.error.message2".ZLocalize());
            Dismiss();
        }

        public virtual void SpinSuccess(CheckableList reelSymbols, string chipsGranted, long totalChipsWon)
        {
            if (multiplierGameObject != null)
            {
                // Reveals the multiplier that both display transitions hide.
                multiplierGameObject.SetActive(true);
            }

            if (reelContainer != null)
            {
                reelContainer.StopMachineAtSymbols(reelSymbols, ReelDelayTimeFloat, ReelOffset);
            }

            statTracker.TrackSpinResult(chipsGranted, isMega);

            // stop spin audio, do stop sparkles. stop animating reels at specified time and show spinning.
            int slotStopInMilli = ((int)(ReelDelayTimeFloat * 1000) * 3); // Hard Coded 3 is just the number of reels
            CasinoUtility.InvokeAfterDelay(this, slotStopInMilli + winAnimationDelayInMilliseconds, () =>
            {
                MasterAudio.FadeOutAllOfSound(ReelSpinningAudio, 0.5f);
                MasterAudio.PlaySoundAndForget(WinStateAudio);
                // Only mega mode shows the payout total. Normal mode leaves that label untouched.
                if (isMega)
                {
                    popupContent.payoutAmountLabel.text = StringFormatUtility.FormatLongForDollarCurrency(totalChipsWon, true);
                }
            });
        }

        /// <summary>
        /// Determines whether the mega lucky bonus popup should be shown
        /// when player doesn't win anything in the non-free version,
        /// this will help to avoid showing mega lucky bonus popup on player's first spin when they have no free spin eligibility
        /// then the mega one in the near future
        /// </summary>
        /// <returns><c>true</c>, if display mega lucky bonus was shoulded, <c>false</c> otherwise.</returns>
        public bool ShouldDisplayMegaLuckyBonus() 
        {
            // The result is true by default. It is false only in normal mode when the feature
            // exists, the player is free-spin eligible and zero chips have been won. A missing
            // feature still gives true.
            bool shouldShow = true;
            LuckyBonusFeature lbFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
            if (!isMega && lbFeature != null && lbFeature.isFreeSpinEligible && lbFeature.totalChipsWon == 0)
            {
                shouldShow = false;
            }
            
            return shouldShow;
        }

        public void DisplayPaytableError()
        {
            PopupFactory.instance.CreateOneButtonErrorPopup("slots.error.title".ZLocalize(), "slots.error.message2".ZLocalize());
        }

        public void OnClose()
        {
            LuckyBonusFeature lbFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();

            // If the feature can't be found, the popup closes without tracking or resetting the
            // total.
            if (lbFeature == null)
            {
                Singleton<Log>.instance.Error("Error in LuckyBonus::OnClose: luckyBonusFeature is null!");
                Dismiss();
                return;
            }

            statTracker.TrackPopupClose(isMega);
            // Clearing the running total makes the next opening start from zero, which feeds the
            // zero check in ShouldDisplayMegaLuckyBonus.
            lbFeature.ResetTotalChipsWon();
            Dismiss();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            LuckyBonusFeature lbFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();

            if (lbFeature == null)
            {
                Singleton<Log>.instance.Error("Error in LuckyBonus::OnDisplayed: luckyBonusFeature is null!");
                return PopupDisplayedEventArgs.EmptyInstance;
            }

            // Remove-then-add stops repeated displays from registering the error popup handler
            // more than once.
            lbFeature.luckyBonusOnFailurePopup -= new LuckyBonusFeature.LuckyBonusFailurePopupHandler(this.DisplayPaytableError);
            lbFeature.luckyBonusOnFailurePopup += new LuckyBonusFeature.LuckyBonusFailurePopupHandler(this.DisplayPaytableError);

            // Setup must run before display, since popupContent is used here.
            popupContent.OnPopupDisplayed();

            statTracker.TrackPopupView(isMega);

            return PopupDisplayedEventArgs.EmptyInstance;
        }
    }
}
