/*
 * Fills the lucky bonus popup from the current user and the cached progressive lucky bonus
 * feature, then drives a ladder of seven streak cells. InitializeContent writes the labels, sets
 * up each cell with its daily streak value and stores the current and previous streak levels as
 * zero-based indices. OnPopupDisplayed later uses those stored indices. If the streak advanced, it
 * plays a progression animation with delays and a sound and tells the feature the player has seen
 * it; otherwise it shows the ladder as it stands. InitializeContent therefore has to run first.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.ProgressiveLuckyBonus;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class ProgressiveLuckyBonusPopupContent : Behavior, ILuckyBonusPopupContent
    {
        #region Serialized Fields
        [RequireField]
        [SerializeField] private UILabel internalBannerLabel;
        
        [RequireField]
        [SerializeField] private UILabel internalGoldLabel;
        
        [RequireField]
        [SerializeField] private UILabel internalPayoutAmountLabel;
        
        [SerializeField]
        [RequireField] private UIGrid multiplierBoxGrid;
        
        [RequireField]
        [SerializeField] private UILabel internalVipBonusLabel;
        
        [RequireField]
        [SerializeField] private UILabel internalDailyBonusLabel;
        
        /// <summary>
        /// Starts as a seven-slot array, but the serialized inspector value replaces it;
        /// InitializeCellControllers reads indices 0 to 6, so it needs at least seven entries.
        /// </summary>
        [SerializeField]
        private ProgressiveLuckyBonusCellController[] cellControllers = new ProgressiveLuckyBonusCellController[ExpectedCellLength];

        [SerializeField]
        [RequireField] private GameObject loyaltyBenefitComponents;
        #endregion

        #region Constants
        private const string VipBonusLocKey = "plb.luckybonus.vipBonusLabel";
		private const string DailyBonusLocKey = "plb.luckybonus.dailyStreakLabel";
        protected const string StreakProgressionSoundKey = "streakprogression";
        private const int ExpectedCellLength = 7;
        #endregion
        
        #region Public Properties
        public UILabel bannerLabel
        {
            get { return internalBannerLabel; }
        }

        public UILabel goldLabel
        {
            get { return internalGoldLabel; }
        }

        public UILabel payoutAmountLabel
        {
            get { return internalPayoutAmountLabel; }
        }
        #endregion

        #region Private Variables
        private int currentStreakIndex;
        private int previousStreakIndex;
        #endregion

        #region Public Methods
        public bool InitializeContent()
        {
            // Returning false lets the caller know the content could not be built; nothing has
            // been written to the labels at this point.
            if (CasinoApp.instance.user == null || CasinoApp.instance.user.userData == null)
            {
                Log.instance.Error("ProgressiveLuckyBonusPopupContent.InitializeContent - App user or App user data was null.");
                return false;
            }

            ProgressiveLuckyBonusFeature plbFeature = CasinoApp.instance.features.GetCached<ProgressiveLuckyBonusFeature>();

            if (plbFeature == null)
            {
                Log.instance.Error("ProgressiveLuckyBonusPopupContent.InitializeContent - Progressive Lucky Bonus Feature is null.");
                return false;
            }

            PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;

            internalGoldLabel.text = pokerUserData.gold.ToString();
            internalBannerLabel.text = "slots.free_spin.ready".ZLocalize();
            internalDailyBonusLabel.text = DailyBonusLocKey.ZLocalize(plbFeature.currentDailyStreakValue);
            // The loyalty (VIP) components are hidden by default and shown only when the feature
            // reports a valid VIP bonus.
            loyaltyBenefitComponents.SetActive(false);

            if (plbFeature.hasValidVipBonus)
            {
                internalVipBonusLabel.text = VipBonusLocKey.ZLocalize(plbFeature.vipBonus);
                loyaltyBenefitComponents.SetActive(true);
            }

            // Reposition lays out the grid's children again after the labels above have changed.
            multiplierBoxGrid.Reposition();
            // Streak levels count from 1 and cells from 0: level 3 maps to cell index 2, and level
            // 0 gives index -1.
            currentStreakIndex = plbFeature.currentStreakLevel - 1;
            previousStreakIndex = plbFeature.previousStreakLevel - 1;

            // The method's result is the cell setup's result, so a missing cell makes the whole
            // content initialization report false.
            return InitializeCellControllers(plbFeature.dailyStreakValues);
        }

        public void OnPopupDisplayed()
        {
            ProgressiveLuckyBonusFeature plbFeature = CasinoApp.instance.features.GetCached<ProgressiveLuckyBonusFeature>();

            if (plbFeature == null)
            {
                Log.instance.Error("ProgressiveLuckyBonusPopupContent.OnPopupDisplayed - Progressive Lucky Bonus Feature is null.");
                return;
            }
                        
            // A previous level equal to or above the current one means no progress, so the ladder
            // is shown statically and the previous level is not updated.
            if (plbFeature.previousStreakLevel >= plbFeature.currentStreakLevel)
            {
                PlayNoStateChangeLadderAnimation();
                return;
            }

            MasterAudio.PlaySoundAndForget(StreakProgressionSoundKey);
            PlayProgressiveLadderAnimation();
            // This runs only on the progression path; the no-change path above returns before
            // reaching it.
            plbFeature.UpdatePreviousStreakAfterPlayerHasSeenPopup();
        }
        #endregion

        #region Private Methods
        private bool InitializeCellControllers(List<string> dailyStreakValues)
        {
            // Both cellControllers and dailyStreakValues are indexed up to ExpectedCellLength - 1,
            // so the list must also hold at least seven values.
            for (int controllerIndex = 0; controllerIndex < ExpectedCellLength; controllerIndex++)
            {
                ProgressiveLuckyBonusCellController cellController = cellControllers[controllerIndex];

                // Stops at the first null cell; cells before it are already initialized and stay
                // that way.
                if (cellController == null)
                {
                    Log.instance.Error("ProgressiveLuckyBonusPopupContent.InitializeCellControllers - Cell controller does not exist. controllerIndex={0}", controllerIndex);
                    return false;
                }

                cellController.Initialize(dailyStreakValues[controllerIndex]);
            }

            return true;
        }

        private void PlayProgressiveLadderAnimation()
        {
            // Example: previous and current both 2 gives previous 1, so cell 1 takes the delayed
            // dim and cell 2 the delayed marquee.
            if (previousStreakIndex == currentStreakIndex)
            {
                previousStreakIndex -= 1;
            }
            
            ActivateCellControllers();
            // Example with previous 1 and current 4: cell 0 dims at once, cells 1 to 3 dim after a
            // delay, and cell 4 goes to marquee after a delay.
            SetInactiveToDimmed(previousStreakIndex);
            SetInbetweenInactiveToDimmed();
            SetCurrentStreakToMarqueeWithDelay();
        }

        private void PlayNoStateChangeLadderAnimation()
        {
            ActivateCellControllers();
            // Cells below the current one dim, the current cell shows the marquee, and cells above
            // keep their inactive state.
            SetInactiveToDimmed(currentStreakIndex);
            SetCurrentStreakToMarquee();
        }

        private void SetInactiveToDimmed(int cellIndex)
        {
            // The upper bound is exclusive, so an index of 0 or below dims nothing.
            for (int stateIndex = 0; stateIndex < cellIndex; stateIndex++)
            {
                cellControllers[stateIndex].SetInactiveToDimmed();
            }
        }

        private void SetCurrentStreakToMarquee()
        {
            cellControllers[currentStreakIndex].SetInactiveToMarquee();
        }
        
        /// <summary>
        /// Switches the current cell between marquee and dimmed; passing false reuses the
        /// inactive-to-dimmed transition value.
        /// </summary>
        public void SetCurrentStreakMarqueeActive(bool active)
        {
            if(active)
            {
                cellControllers[currentStreakIndex].SetActiveToMarquee();
            }
            else
            {
                cellControllers[currentStreakIndex].SetInactiveToDimmed();
            }
            
        }
        
        private void SetCurrentStreakToMarqueeWithDelay()
        {
            cellControllers[currentStreakIndex].SetInactiveToMarqueeWithDelay();
        }

        private void SetInbetweenInactiveToDimmed()
        {
            // When previousStreakIndex is negative, as with a previous level of 0, no delayed
            // dimming happens.
            if (previousStreakIndex >= 0)
            {
                for (int stateIndex = previousStreakIndex; stateIndex < currentStreakIndex; stateIndex++)
                {
                    cellControllers[stateIndex].SetInactiveToDimmedWithDelay();
                }
            }
        }

        private void ActivateCellControllers()
        {
            // Every entry in the array is activated, including any beyond the seventh.
            foreach (ProgressiveLuckyBonusCellController cellController in cellControllers)
            {
                cellController.Activate(true);
            }
        }

        /// <summary>
        /// The interface requires this method, but it has no effect for this popup.
        /// </summary>
        public void SetGoldModeLabels(bool isGold)
        {
            return;
        }
        #endregion
    }
}
