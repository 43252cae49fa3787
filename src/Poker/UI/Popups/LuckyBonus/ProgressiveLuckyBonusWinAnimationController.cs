/*
 * Plays the win sequence after a lucky bonus spin. OnSpinResult splits actualWinnings into a base
 * amount, an amount after the regular multiplier and an amount after VIP, and adds the win to a
 * running total. DisplayFinalResults starts a chain of callbacks: regular multiplier (skipped for
 * mega results), VIP badge if valid, streak badge, a rollup to the full win, a floater to the
 * total label, then the total rollup and OnAnimationComplete. These steps share amounts through
 * fields, so OnSpinResult must run before DisplayFinalResults for each spin.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.Features.ProgressiveLuckyBonus;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class ProgressiveLuckyBonusWinAnimationController : LuckyBonusWinAnimationController
    {
        #region Serialized Fields
        [SerializeField]
        [RequireField] private float winningsFloaterAnimationDuration = 1f;

        [SerializeField]
        [RequireField] private float winningsFloaterAnimationDelay;

        [RequireField]
        [SerializeField] private GameObject chipsWonFloater;

        [RequireField]
        [SerializeField] private GameObject currencyFrame;
        
        [RequireField]
        [SerializeField] private GameObject bannerLabelContainer;
        
        [RequireField]
        [SerializeField] private GameObject totalWinningsContainer;

        [RequireField]
        [SerializeField] private GameObject payTableButton;
        
        [RequireField]
        [SerializeField] private UILabel totalWinningsLabel;
        
        [RequireField]
        [SerializeField] private UILabel bannerLabel;

        [SerializeField]
        [RequireField] private ChipsWonFloater chipFloaterTweenScript;

        [SerializeField]
        [RequireField] private IncrementLabelNumbersOverTime currentWinRollup;

        [RequireField]
        [SerializeField] private IncrementLabelNumbersOverTime totalWinningsRollup;

        [SerializeField]
        [RequireField] private BannerLabelFader bannerLabelFader;

        /// <summary>
        /// Applied to the banner fader once, in Start.
        /// </summary>
        [RequireField]
        [SerializeField] private float bannerFaderDelay = 0.5f;

        [SerializeField]
        [RequireField] protected ProgressiveLuckyBonusMultiplier progressiveMultiplier;

        [RequireField]
        [SerializeField] private float waitTimeBeforeWinningsPulse;
        #endregion

        #region Private Properties
        /// <summary>
        /// Stored by DisplayFinalResults and invoked at the end of the chain, or at once when the
        /// bonus data is missing.
        /// </summary>
        private Action animationComplete;
        /// <summary>
        /// Amount before any multiplier, worked back from actualWinnings in DetermineLabelNumbers.
        /// </summary>
        private long startingAmountDisplayed;
        private long baseWinnings;
        private long winningsWithRegularMultiplier;
        private long winningsWithVip;
        /// <summary>
        /// Running sum of all wins shown in the total label; only Start resets it to zero.
        /// </summary>
        private long myTotalWinnings;
        private string dailyStreakValue;
        private string vipBonus;
        private bool isMegaResult;
        private bool showVipMultiplier;
        
        /// <summary>
        /// Starts true; DisplayFinalResults sets it again on every call.
        /// </summary>
        private bool showStreakMultiplier = true;

        private const long TotalWinningsDefault = 0;
        private const string RollupSoundEffect = "rollupSound";
        private const string WinningsLabelMovementTransitionSound = "WinningsLabelMovement";
        private const string WinningsLabelPayOutSound = "payoutsound";
        private const float FloatZero = 0;
        private const string ChipWinningsPrefabName = "ChipsWonFloater";
        private const string MultiplierSymbol = "x";

        #endregion

        #region Unity Lifecycle Methods
        public void Start ()
        {
            myTotalWinnings = TotalWinningsDefault;
            // Start shows the total as zero and the current win at the base amount, which is zero
            // before any spin.
            totalWinningsLabel.text = StringFormatUtility.FormatLongForDollarCurrency(myTotalWinnings, true);
            chipsWonLabel.text = StringFormatUtility.FormatLongForDollarCurrency(startingAmountDisplayed, true);
            bannerLabelFader.SetFadeTime(bannerFaderDelay); 
        }

        public void OnDisable ()
        {
            // Turning the currency frame back on when disabled means the next time the popup opens
            // it starts visible.
            currencyFrame.SetActive(true);
        }
        #endregion

        #region Public Methods
        public override void OnSpinResult(bool isMega)
        {
            isMegaResult = isMega;
            DetermineLabelNumbers();
            // Added before any animation, so the total rollup later counts up from myTotalWinnings
            // - actualWinnings.
            myTotalWinnings += actualWinnings;
            chipsWonLabel.text = StringFormatUtility.FormatLongForDollarCurrency(startingAmountDisplayed, true);
            totalWinningsContainer.SetActive(false);

            // Mega results clear the banner text; the container is still shown below.
            if (isMega)
            {
                bannerLabel.text = string.Empty;
            }
            
            bannerLabelContainer.SetActive(true);
        }

        public override void DisplayFinalResults(Action animationCompleteCallback)
        {
            animationComplete = animationCompleteCallback;

            ProgressiveLuckyBonusFeature plbFeature = CasinoApp.instance.features.GetCached<ProgressiveLuckyBonusFeature>();

            // Without a feature or streak value, the full win is shown at once and the callback
            // fires; no multiplier or total animation runs.
            if (plbFeature == null || string.IsNullOrEmpty(plbFeature.currentDailyStreakValue))
            {
                //If the bonus data is missing, we'll display a no bonus result.
                showVipMultiplier = false;
                showStreakMultiplier = false;
                chipsWonLabel.text = StringFormatUtility.FormatLongForDollarCurrency(actualWinnings, true);
                if (animationComplete != null)
                {
                    animationComplete();
                }
                return;
            }

            showVipMultiplier = plbFeature.hasValidVipBonus;
            showStreakMultiplier = true;
            if (plbFeature.hasValidVipBonus)
            {
                vipBonus = plbFeature.vipBonus;
            }

            dailyStreakValue = plbFeature.currentDailyStreakValue;

            winningsLabel.text = "slots.current_winnings".ZLocalize();
            payTableButton.SetActive(false);

            // Non-mega results animate the regular multiplier first and continue from its
            // callback; mega results go straight on, since their multiplier was forced to 1.
            if (!isMegaResult)
            {
                progressiveMultiplier.ActivateRegularMultiplier(MultiplierSymbol + actualMultiplier, RegularMultiplierFinishedAnimating);
                return;
            }
            RegularMultiplierFinishedAnimating();
        }

        public void RegularMultiplierFinishedAnimating()
        {
            // Only non-mega results roll up from the base amount to the regular-multiplier amount.
            if (!isMegaResult)
            {
                PlayRollupEffect(currentWinRollup, startingAmountDisplayed, winningsWithRegularMultiplier);
                bannerLabelFader.FadeOutLabel();
            }
            
            chipsWonLabel.text = StringFormatUtility.FormatLongForDollarCurrency(winningsWithRegularMultiplier, true);

            // The VIP path returns here; the streak badge is then started from
            // VipFinishedAnimating.
            if (showVipMultiplier)
            {
                progressiveMultiplier.ActivateVipMultiplier(vipBonus, VipFinishedAnimating);
                return;
            }

            if (showStreakMultiplier)
            {
                progressiveMultiplier.ActivateStreakMultiplier(dailyStreakValue, AllMultiplierPulseAnimationsComplete);
            }
            else
            {
                if (animationComplete != null)
                {
                    animationComplete();
                }

                return;
            }
        }

        public void VipFinishedAnimating()
        {
            StartCoroutine(WaitBeforeWinningsPulse());
            
            // Rolls up from the regular-multiplier amount to the VIP amount, then the streak badge
            // starts.
            PlayRollupEffect(currentWinRollup, winningsWithRegularMultiplier, winningsWithVip);
            bannerLabelFader.FadeOutLabel();

            progressiveMultiplier.ActivateStreakMultiplier(dailyStreakValue, AllMultiplierPulseAnimationsComplete);
        }

        public void AllMultiplierPulseAnimationsComplete()
        {
            StartCoroutine(WaitBeforeWinningsPulse());
            // The last rollup reaches the full win, and its completion starts the total winnings
            // animation.
            PlayRollupEffect(currentWinRollup, winningsWithVip, actualWinnings, StartAnimateTotalWinnings);

            bannerLabelFader.FadeOutLabel();
        }

        private void StartAnimateTotalWinnings()
        {
            StartCoroutine(AnimateTotalWinnings());
        }

        //This small wait is to buy a bit of time in between the multiplier pulses and fading out the banner
        private IEnumerator WaitBeforeWinningsPulse()
        {
            yield return new WaitForSeconds(waitTimeBeforeWinningsPulse);
        }

        private IEnumerator AnimateTotalWinnings()
        {
            totalWinningsContainer.SetActive(true);
            yield return new WaitForSeconds(winningsFloaterAnimationDelay);

            MasterAudio.PlaySoundAndForget(WinningsLabelMovementTransitionSound);
            chipsWonFloater.SetActive(true);
            // The floater carries actualWinnings to the total label, and its arrival starts the
            // total rollup.
            chipFloaterTweenScript.AnimateToWinner(winningsFloaterAnimationDuration, totalWinningsLabel, actualWinnings, PlayTotalWinningsRollup);
           
        }

        private void PlayTotalWinningsRollup()
        {
            // Example: total was 500 and this win is 200, so myTotalWinnings is 700 and the rollup
            // runs from 500 to 700.
            PlayRollupEffect(totalWinningsRollup, myTotalWinnings - actualWinnings, myTotalWinnings, OnAnimationComplete);
        }

        public void PlayChipExplosion(GameObject requestedPrefab)
        {
            if (requestedPrefab != null)
            {
                requestedPrefab.SetActive(true);
            }
        }

        public void OnAnimationComplete()
        {
            // The pooled effect is activated by PlayChipExplosion when the pool hands it over.
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, "VFX_Lucky_chip_win_mega", transform,  PlayChipExplosion);
            MasterAudio.PlaySoundAndForget(WinningsLabelPayOutSound);
            totalWinningsLabel.text = StringFormatUtility.FormatLongForDollarCurrency(myTotalWinnings, true);
            payTableButton.SetActive(true);
            bannerLabel.text = string.Empty;

            animationComplete();
        }

        #endregion

        #region Private Methods
        private void PlayRollupEffect(IncrementLabelNumbersOverTime rollup, long start, long end, Action callback = null)
        {
            MasterAudio.PlaySoundAndForget(RollupSoundEffect);
            rollup.SetValuesAndExecute(start, end, callback);
        }

        private void DetermineLabelNumbers()
        {
            // Raw feature values are scaled by 0.01, so a raw 25 becomes 0.25.
            float currentStreakValue = FloatZero;
            float vipValue = FloatZero;

            ProgressiveLuckyBonusFeature plbFeature = CasinoApp.instance.features.GetCached<ProgressiveLuckyBonusFeature>();

            if (isMegaResult)
            {
                // Mega results use no regular multiplier, so all the base-amount maths below
                // divides by 1 + bonuses.
                actualMultiplier = 1;
            }
            
            // With no feature, the starting and intermediate amounts keep their values from the
            // previous spin.
            if (plbFeature != null)
            {
                currentStreakValue = plbFeature.rawCurrentStreakValue * 0.01f;
                
                if (plbFeature.hasValidVipBonus)
                {
                    var rawVipValue = plbFeature.rawVipBonus * 0.01f;
                    vipValue = (float)Math.Round(rawVipValue, 2);
                }

                //Both multipliers can combine for a total.
                if (vipValue > FloatZero && currentStreakValue > FloatZero)
                {
                    //The vip and streak values are summed together						
                    float combinedMultiplierValue = vipValue + currentStreakValue;
                    // Example: VIP 0.10, streak 0.25, multiplier 2 gives 0.70 + 2 = 2.70, so a win
                    // of 2700 has a base amount of 1000.
                    double roundedCombinedMultiplier = Math.Round((combinedMultiplierValue * actualMultiplier), 2) + actualMultiplier;
                    
                    startingAmountDisplayed = Convert.ToInt64(actualWinnings / roundedCombinedMultiplier);
                }
                else if (currentStreakValue > FloatZero)
                {
                    // Example: streak 0.25 and multiplier 2 give 2.5, so a win of 2500 has a base
                    // amount of 1000.
                    double dailyMultiplierValue = currentStreakValue * actualMultiplier + actualMultiplier;
                    startingAmountDisplayed = Convert.ToInt64(actualWinnings / dailyMultiplierValue);
                }
                else if (vipValue > FloatZero)
                {
                    double vipMultiplierValue = vipValue * actualMultiplier + actualMultiplier;
                    startingAmountDisplayed = Convert.ToInt64(actualWinnings / vipMultiplierValue);
                }
                else
                {
                    // Plain integer division, so a remainder is dropped from the base amount.
                    startingAmountDisplayed = actualWinnings / actualMultiplier;
                }

                // Continuing the 2700 example: 1000 × 2 = 2000 after the regular multiplier, which
                // leaves 700 to come from the bonuses.
                winningsWithRegularMultiplier = startingAmountDisplayed * actualMultiplier;
                long pureVipAndDailyWinnings = actualWinnings - winningsWithRegularMultiplier;
                float bonusValueSum = vipValue + currentStreakValue;
                // The bonus part is split by each bonus's share: 700 × 0.10 / 0.35 = 200, so the
                // VIP amount is 2200 and the streak adds the remaining 500.
                winningsWithVip = bonusValueSum > FloatZero
                    ? winningsWithRegularMultiplier + Convert.ToInt64(pureVipAndDailyWinnings * (vipValue / bonusValueSum))
                    : winningsWithRegularMultiplier;
            }
        }
        #endregion
    }
}
