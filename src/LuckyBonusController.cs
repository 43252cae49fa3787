/*
 * Drives the lucky bonus slot popup as a state machine. UpdateState records the previous state,
 * stores the new one and runs that state's handler. The normal and mega display states are the
 * idle base that popup dismissals, purchases and failed spins return to. A spin attempt picks
 * either a free spin or a mega spin paid in gold, asks LuckyBonusFeature to spin and waits for its
 * static luckyBonusOnSpinResult event. The result is shown after the reel time, then a delayed Win
 * state plays a pooled effect and the win animation before settling in MegaDisplay. The paytable
 * and buy page open as popups only from an idle display state.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features;
using Wellezo.Poker.Features.GooglePlayAchievements;
using Wellezo.Poker.Features.LuckyBonus;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Popups.LuckyBonus;

public class LuckyBonusController : Wellezo.Casino.Unity.Behavior
{
    #region Constants
    /// <summary>
    /// Gold staked on a paid spin; Start resets goldAmount to this and SetGoldAmount changes it.
    /// </summary>
    public const int DefaultGoldAmount = 2;
    public const string WinStatePrefabName = "VFX_Lucky_chip_win_mega";
    #endregion

    #region consts
    protected const string LuckyBonusToMegaLuckyBonusTransitionSound = "luckytomegatransition";
    #endregion

    #region Exposed to Editor
    [SerializeField]
    [Wellezo.Casino.RequireField]
    protected LuckyBonusView luckyBonusViewScript = null;
    [Wellezo.Casino.RequireField]
    [SerializeField]
    protected LuckyBonusWinAnimationController winAnimationController = null;

    /// <summary>
    /// Raised in OnSpinAttempt just before entering Spinning, for both free and paid spins.
    /// </summary>
    public UnityEngine.Events.UnityEvent spinAllowed;
    #endregion

    #region States
    public enum State
    {
        NormalDisplay,
        MegaDisplay,
        Paytable,
        PaytableError,
        ShowingBuyPage,
        Spinning,
        Win,
    }

    public State currentState
    {
        get;
        private set;
    }

    /// <summary>
    /// The state before the latest UpdateState call; IsIdleAndNotTransitioning and OnSpinAttempt
    /// read it.
    /// </summary>
    private LuckyBonusController.State previousState;
    /// <summary>
    /// Set by OnSpinAttempt and read by OnSpin: NormalDisplay means a free spin, MegaDisplay means
    /// a paid spin.
    /// </summary>
    private LuckyBonusController.State spunState;

    #endregion

    #region Variables
    public int goldAmount
    {
        get;
        private set;
    }

    #endregion

    #region Monobehaviour functions
    protected virtual void Start()
    {
        // Removing before adding guarantees a single subscription to purchase events.
        Singleton<PurchaseManager>.instance.purchaseCompleted -= OnPurchaseCompleted;
        Singleton<PurchaseManager>.instance.purchaseCompleted += OnPurchaseCompleted;

        luckyBonusViewScript.OnLuckyBonusDismissed -= OnLuckyBonusDismissed;
        luckyBonusViewScript.OnLuckyBonusDismissed += OnLuckyBonusDismissed;

        goldAmount = LuckyBonusController.DefaultGoldAmount;

        // With a null view no state is set and currentState keeps its default, NormalDisplay.
        SwitchToCorrectBaseState();
    }

    protected void OnDisable()
    {
        // Drops pending delayed callbacks, such as the result display and the Win switch, so they
        // do not fire on a disabled controller.
        CasinoUtility.CancelInvokeByRequester(this);

        // The spin-result handler is left attached only while a spin waits for its result.
        if(currentState == State.Spinning)
        {
            LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;
        }
    }

    private void OnDestroy()
    {
        Singleton<PurchaseManager>.instance.purchaseCompleted -= OnPurchaseCompleted;

        LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;

        LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
        if(luckyBonusFeature != null)
        {
            // AttemptToLoadPaytablePopup may still be attached here if a paytable retry was
            // pending.
            luckyBonusFeature.luckyBonusOnRetryPaytable -= AttemptToLoadPaytablePopup;
        }
    }
    #endregion

    #region base state handling
    public void UpdateState(LuckyBonusController.State newState)
    {
        previousState = currentState;
        currentState = newState;
        // For Paytable, ShowingBuyPage and Spinning the handler runs only when coming from a
        // display state; otherwise currentState still changes but nothing else happens. For
        // example, Spinning followed by ShowingBuyPage leaves the state at ShowingBuyPage with no
        // popup.
        switch(currentState)
        {
            case LuckyBonusController.State.NormalDisplay:
            {
                OnNormalDisplay();
            }
            break;
            case LuckyBonusController.State.MegaDisplay:
            {
                OnDisplayMega();
            }
            break;
            case LuckyBonusController.State.Win:
            {
                OnWinState();
            }
            break;
            case LuckyBonusController.State.Paytable:
            {
                if(IsIdleAndNotTransitioning())
                {
                    OnPaytable();
                }
            }
            break;
            case LuckyBonusController.State.PaytableError:
            {
                OnPayTableError();
            }
            break;
            case LuckyBonusController.State.ShowingBuyPage:
            {
                if(IsIdleAndNotTransitioning())
                {
                    OnBuyPage();
                }
            }
            break;
            case LuckyBonusController.State.Spinning:
            {
                if(IsIdleAndNotTransitioning())
                {
                    OnSpin();
                }
            }
            break;
        }
    }

    /// <summary>
    /// True when the state before the current one was a display state, i.e. the popup was idle when
    /// the request arrived.
    /// </summary>
    private bool IsIdleAndNotTransitioning()
    {
        return previousState == State.NormalDisplay || previousState == State.MegaDisplay;
    }

    protected virtual void OnNormalDisplay()
    {
        luckyBonusViewScript.TransitionToNormalDisplay();
    }

    protected virtual void OnDisplayMega()
    {
        luckyBonusViewScript.TransitionToMegaDisplay();
        luckyBonusViewScript.SwitchedToMegaLuckyBonus();
    }

    /// <summary>
    /// Chooses mega or normal display from the view; does nothing if the view reference is null.
    /// </summary>
    protected void SwitchToCorrectBaseState()
    {
        if(luckyBonusViewScript != null)
        {
            if(luckyBonusViewScript.ShouldDisplayMegaLuckyBonus())
            {
                UpdateState(LuckyBonusController.State.MegaDisplay);
            }
            else
            {
                UpdateState(LuckyBonusController.State.NormalDisplay);
            }
        }
    }
    #endregion

    #region BuyPage

    public void AttemptToOpenBuyPage()
    {
        UpdateState(LuckyBonusController.State.ShowingBuyPage);
    }

    private void OnBuyPage()
    {
        // Static setting read by the buy page, so it is set before the popup is created.
        BuyPagePopup.desiredPurchaseCategory = BuyPagePopup.PurchaseCategories.Gold;
        PopupFactory.instance.CreatePopupWithLoadingOverlay("BuyPagePopup",
        (GameObject popup)=>
        {
            Wellezo.Casino.Unity.UI.Popups.Popup popupScript = popup.GetComponent<Wellezo.Casino.Unity.UI.Popups.Popup>();
            Wellezo.Poker.UI.Popups.BuyPagePopup buyPagePopupScript = popup.GetComponent<BuyPagePopup>();
            if(popupScript != null && buyPagePopupScript != null)
            {
                // Closing the buy page, with or without a purchase, returns to a display state;
                // otherwise the controller would stay in ShowingBuyPage and a later Spinning state
                // would skip OnSpin.
                popupScript.dismissed +=
                (Wellezo.Casino.Unity.UI.Popups.Popup sender, Wellezo.Casino.Unity.UI.Popups.PopupDismissedEventArgs e) =>
                {
                    SwitchToCorrectBaseState();
                };
            }
        }
        , true);
    }

    private void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchasedItemId, PurchaseableItem item)
    {
        // Any completed purchase refreshes the gold label and leaves the current state, such as
        // ShowingBuyPage, for a display state.
        luckyBonusViewScript.UpdateGoldLabelAfterPurchase();
        SwitchToCorrectBaseState();
    }
    #endregion

    #region WinState
    protected virtual void OnWinState()
    {
        // Unity's overloaded null check makes a destroyed controller skip the request; this state
        // can be reached from a delayed callback.
        if(this != null)
        {
            Wellezo.Casino.Unity.BehaviorSingleton<Wellezo.Casino.Unity.ObjectPool.PrefabPoolManager>.instance.RequestInstance(this, LuckyBonusController.WinStatePrefabName, transform, DisplayWinnings);
        }
    }

    protected virtual void DisplayWinnings(GameObject requestedPrefab)
    {
        if(requestedPrefab != null)
        {
            requestedPrefab.SetActive(true);
        }
        else
        {
            Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("LuckyBonusController received a null prefab when requesting {0}, user will not see winning prefab!", LuckyBonusController.WinStatePrefabName);
        }

        // Runs even when no prefab arrived, so the win sequence still ends in MegaDisplay.
        StartCoroutine(WaitAndSwitchToMega());
    }
    #endregion

    public void OnSpinAttempt()
    {
        // Repeated pulls during a spin or its win animation are ignored.
        if(currentState == State.Spinning || currentState == State.Win)
        {
            return;
        }

        LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
        // Checks run in order. A missing feature right after a normal display is an error. A
        // normal display with a free spin available spins for free. Anything else is a paid spin
        // needing goldAmount gold: with goldAmount 2, gold 5 spins and gold 1 opens the buy page.
        if(previousState == State.NormalDisplay && luckyBonusFeature == null)
        {
            UpdateState(State.PaytableError);
        }
        else if(currentState == State.NormalDisplay && luckyBonusFeature != null && luckyBonusFeature.isFreeSpinEligible)
        {
            spunState = State.NormalDisplay;
            // Listeners are told before the state becomes Spinning; UpdateState then runs OnSpin,
            // which sends the request.
            spinAllowed.Invoke();
            UpdateState(State.Spinning);
        }
        else
        {
            Wellezo.Casino.Auth.User user = CasinoApp.instance.user;
            PokerUserData userData = user != null ? user.userData as PokerUserData : null;
            if(user == null || userData == null)
            {
                UpdateState(State.PaytableError);
            }
            else if(userData.gold >= goldAmount)
            {
                // Marks a paid spin, even when reached from NormalDisplay without free-spin
                // eligibility.
                spunState = State.MegaDisplay;
                spinAllowed.Invoke();
                UpdateState(State.Spinning);
            }
            else
            {
                UpdateState(State.ShowingBuyPage);
            }
        }
    }

    #region Paytable
    private void OnPayTableError()
    {
        luckyBonusViewScript.DisplayPaytableError();
    }
    #endregion

    /// <summary>
    /// Affects later paid spins and the stake shown by the paytable in mega mode.
    /// </summary>
    public void SetGoldAmount(int goldAmount)
    {
        this.goldAmount = goldAmount;
    }

    /// <summary>
    /// Gives the win effect two seconds before the final results animation, whose completion
    /// callback switches to MegaDisplay.
    /// </summary>
    protected virtual System.Collections.IEnumerator WaitAndSwitchToMega()
    {
        yield return new WaitForSeconds(2f);
        winAnimationController.DisplayFinalResults(OnWinningDisplayComplete);
    }

    protected virtual void OnWinningDisplayComplete()
    {
        UpdateState(LuckyBonusController.State.MegaDisplay);
    }

    private void OnLuckyBonusDismissed()
    {
        // Stops reel audio and detaches the result handler, so a result arriving after the popup
        // closes is not shown.
        MasterAudio.StopAllOfSound("reel_spin");
        LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;
    }

    private void OnSpin()
    {
        // When no feature is found, skipSpin tells the view not to spin, and OnSpinResult is not
        // subscribed.
        bool skipSpin = false;

        string bet = string.Empty;

        LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
        if(luckyBonusFeature == null)
        {
            skipSpin = true;
        }
        else
        {
            // Reattached for each spin; OnSpinResult detaches itself after the first result.
            LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;
            LuckyBonusFeature.luckyBonusOnSpinResult += OnSpinResult;

            if(spunState == State.MegaDisplay)
            {
                // bet stays empty for free spins; for paid spins it is the stake as text for the
                // view.
                bet = goldAmount.ToString();

                luckyBonusFeature.SpinPaidSlot(goldAmount);

                // Deducts the stake from the shown gold at once: a label of 10 with goldAmount 2
                // shows 8. ShowSpinResult later overwrites this with the user's gold.
                long currentGoldAmount = System.Convert.ToInt64(luckyBonusViewScript.GetPopupText());
                long newGoldAmount = currentGoldAmount - goldAmount;
                luckyBonusViewScript.SetPopupGoldLabelText(newGoldAmount.ToString());
            }
            else
            {
                luckyBonusFeature.SpinFreeSlot();
            }
        }

        luckyBonusViewScript.OnSpin(skipSpin, bet);
    }

    /// <summary>
    /// Runs after the reel time and shows the failure or the result; unless it exits early, it then
    /// refreshes the gold label from user data and tries the achievement.
    /// </summary>
    private void ShowSpinResult()
    {
        LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
        // If the feature or the view is gone, stops the reel sound and returns to idle without a
        // result.
        if(luckyBonusFeature == null || luckyBonusViewScript == null)
        {
            MasterAudio.StopAllOfSound("reel_spin");
            SwitchToCorrectBaseState();
            return;
        }

        int spinTimeInMs = 0;
        if(luckyBonusFeature.requestStatus == LuckyBonusFeature.SpinSlotRequestStatus.Failure)
        {
            luckyBonusViewScript.SpinFailure();
            SwitchToCorrectBaseState();
        }
        else
        {
            luckyBonusViewScript.SpinSuccess(luckyBonusFeature.reelSymbols, luckyBonusFeature.chipsGranted.ToString(), luckyBonusFeature.totalChipsWon);

            // Per-reel delay in milliseconds times three: 0.5 s gives 500 × 3 = 1500 ms. The Win
            // state starts after that plus the view's win animation delay.
            spinTimeInMs = (int)(luckyBonusViewScript.ReelDelayTimeFloat * 1000) * 3;
            SetMultiplierValues(luckyBonusFeature.chipsGranted, luckyBonusFeature.multiplier, luckyBonusFeature.totalLuckyBonusSpins);

            winAnimationController.OnSpinResult(luckyBonusViewScript.isMega);

            //shows the win state
            CasinoUtility.InvokeAfterDelay(this, spinTimeInMs + luckyBonusViewScript.winAnimationDelayInMilliseconds,
            () =>
            {
                UpdateState(LuckyBonusController.State.Win);
            });
        }

        //updates the users gold amount
        if(CasinoApp.instance.user != null)
        {
            PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
            if(userData != null)
            {
                // Replaces the value deducted locally in OnSpin with the gold held in user data.
                luckyBonusViewScript.SetPopupGoldLabelText(userData.gold.ToString());
            }
        }

        // Attempted after every shown result, success or failure, whenever the Google Play user is
        // logged in.
        AttemptUnlockGooglePlayAchievement();
    }

    private void AttemptUnlockGooglePlayAchievement()
    {
        GooglePlayUser user = GooglePlayUser.instance;
        if(user.IsLoggedIn)
        {
            LuckyBonusAchievement achievement = new LuckyBonusAchievement();
            user.ReportAchievement(achievement);
        }
    }

    private void SetMultiplierValues(long chipsWon, int multiplier, int spinsRemaining)
    {
        winAnimationController.actualWinnings = chipsWon;
        winAnimationController.actualMultiplier = multiplier;
        //chips granted and win amount are modified by the multiplier only when its not mega spin
        if(luckyBonusViewScript.isMega == false)
        {
            // Integer division recovers the pre-multiplier amount: 300 chips at multiplier 3 gives
            // 100.
            winAnimationController.preMultipliedWinnings = chipsWon / multiplier;
        }
        else
        {
            //Under mega mode, chips granted are not multiplied nor the win amounts
            winAnimationController.preMultipliedWinnings = chipsWon;
        }
    }

    private void OnSpinResult(double timeTillNextFreeSpin)
    {
        // Detached first so one spin's result is handled once.
        LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;

        // Waits the view's slot spin time so the reels finish before the result is shown.
        CasinoUtility.InvokeAfterDelay(this, luckyBonusViewScript.SlotSpinTimeInMilliSeconds,
        () =>
        {
            ShowSpinResult();
        });
    }

    #region PayTable
    public void AttemptToLoadPaytablePopup()
    {
        // Ignored while a spin or its win is in progress.
        if(currentState != State.Spinning && currentState != State.Win)
        {
            LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
            // Both the chip and the gold payout data must be initialized before the paytable
            // opens.
            if(luckyBonusFeature != null && luckyBonusFeature.payoutFinishInitialization && luckyBonusFeature.goldPayoutFinishInitialization)
            {
                UpdateState(State.Paytable);
            }
            else if(luckyBonusFeature != null)
            {
                // Otherwise it shows a loading overlay and subscribes this method to the retry
                // event, so it runs again when the retry finishes. Then it retries the failed
                // requests; OnPaytable and OnDestroy detach the handler.
                PopupFactory.instance.CreateAndShowLoadingOverlay();

                luckyBonusFeature.retryingFetchingPaytableData = true;

                luckyBonusFeature.luckyBonusOnRetryPaytable -= AttemptToLoadPaytablePopup;
                luckyBonusFeature.luckyBonusOnRetryPaytable += AttemptToLoadPaytablePopup;

                luckyBonusFeature.retryFailedPaytableAjaxRequests();
            }
            else
            {
                UpdateState(State.PaytableError);
            }
        }
    }

    private void OnPaytable()
    {
        LuckyBonusFeature luckyBonusFeature = PokerApp.instance.features.GetCached<LuckyBonusFeature>();
        if(luckyBonusFeature == null)
        {
            UpdateState(State.PaytableError);
        }
        else
        {
            DisplayPaytable();
            // Detached once shown, so later retries do not reopen the paytable.
            luckyBonusFeature.luckyBonusOnRetryPaytable -= AttemptToLoadPaytablePopup;
        }
    }

    public void DisplayPaytable()
    {
        PopupFactory.instance.OverlayPopup("LuckyBonusPaytable",
        (GameObject popup)=>
        {
            Wellezo.Casino.Unity.UI.Popups.Popup popupScript = popup.GetComponent<Wellezo.Casino.Unity.UI.Popups.Popup>();
            LuckyBonusPaytable paytableScript = popup.GetComponent<LuckyBonusPaytable>();
            if(popupScript != null && paytableScript != null)
            {
                // In mega mode the current stake is passed along as well.
                paytableScript.isMegaLuckyBonus = luckyBonusViewScript.ShouldDisplayMegaLuckyBonus();
                if(paytableScript.isMegaLuckyBonus == true)
                {
                    paytableScript.goldAmountSelected = goldAmount;
                }

                // Marquee effects stay off while the paytable is open; dismissal restores them and
                // leaves the Paytable state.
                luckyBonusViewScript.SetMarqueeVfxActive(false);
                luckyBonusViewScript.statTracker.TrackPaytableView(paytableScript.isMegaLuckyBonus);

                popupScript.dismissed +=
                (Wellezo.Casino.Unity.UI.Popups.Popup sender, Wellezo.Casino.Unity.UI.Popups.PopupDismissedEventArgs e) =>
                {
                    luckyBonusViewScript.SetMarqueeVfxActive(true);
                    SwitchToCorrectBaseState();
                };
            }
        }
        , false);
    }
    #endregion
}
