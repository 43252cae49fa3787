/*
 * Drives a slider that shows how far the user's loyalty points have moved through their current
 * tier. The overridden load and fetch handlers all pass the feature's current tier, points and
 * last-tier flag into SetProgressBarValue. That method decides both the slider value and whether
 * the bar stays visible. A failed feature load simply hides the bar.
 */
#region Using directives

using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.UI;
using Wellezo.Poker.UI.Loyalty;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;

#endregion

namespace Wellezo.Poker.UI.Popups {

	public class LoyaltyProgressBar : LoyaltyUIUpdater
	{
        [RequireField]
        [SerializeField] private UISlider loyaltyProgressBar;

        /// <summary>
        /// The bar is shown here, but SetProgressBarValue hides it again and re-shows it only if it
        /// can compute a value.
        /// </summary>
        protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
        {
            loyaltyProgressBar.gameObject.SetActive(true);
            SetProgressBarValue(loyaltyFeature.GetCurrentLoyaltyTier(), loyaltyFeature.GetCurrentLoyaltyPoints(), loyaltyFeature.IsUserInLastTier());
        }

        protected override void HandleFeatureLoadFail()
        {
            loyaltyProgressBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Later data fetches reuse the same calculation, so the bar tracks point changes after the
        /// first load.
        /// </summary>
        protected override void HandleFetchDataSuccess(LoyaltyFeature loyaltyFeature)
        {
            SetProgressBarValue(loyaltyFeature.GetCurrentLoyaltyTier(), loyaltyFeature.GetCurrentLoyaltyPoints(), loyaltyFeature.IsUserInLastTier());
        }

        /// <summary>
        /// Hides the bar first and re-shows it only on a path that sets a value. A null tier, or a
        /// tier whose max is not above its min, leaves the bar hidden.
        /// </summary>
        private void SetProgressBarValue(Tier currentTier, long currentLoyaltyPoints, bool isUserInLastTier)
        {
            loyaltyProgressBar.gameObject.SetActive(false);

            // In the last tier there is no next threshold to measure against, so the bar is simply
            // shown full.
            if (isUserInLastTier)
            {
                loyaltyProgressBar.value = 1.0f;
                loyaltyProgressBar.gameObject.SetActive(true);
                return;
            }

            if (currentTier != null)
            {
                // Example: min 1000, max 3000, points 1500 gives a range of 2000 and progress of
                // 500, so the slider is set to 0.25.
                long currentTierRange = currentTier.maxTierPoints - currentTier.minTierPoints;
                long xpToBeShown = currentLoyaltyPoints - currentTier.minTierPoints;

                // Guards against dividing by zero or a negative range from malformed tier data.
                if (currentTierRange > 0)
                {
                    loyaltyProgressBar.value = ((float)xpToBeShown) / ((float)currentTierRange);
                    loyaltyProgressBar.gameObject.SetActive(true);
                }
            }
        }
	}
}
