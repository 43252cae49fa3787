using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using System.Collections.Generic;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Tracking;
using UnityEngine;

namespace Wellezo.Poker.Unity.Loyalty.DataSource
{
    /// <summary>
    /// Basic data source for feeding loyalty tier benefits info into the DynamicTable.
    /// Attach this to an object, put a UITable and DynamicTable on that object,
    /// and set up a prefab to use for each cell.
    /// Then in the cell prefab, your DynamicTableCellController should have a UILabel for
    /// the benefit name, and a UILabel for the multiplier value. See the BenefitsMatrixCellController
    /// to see how this data source fills the cell dictionary.
    ///
    /// @see LoyaltyFaqDataSource
    /// </summary>
    public class LoyaltyTierBenefitsDataSource : DynamicPropertyDataSource
    {
        /// <summary>
        /// Tier keys get a one-based suffix from GetDictionaryKey, so the cell reads "tier_1",
        /// "highlight_1" and so on.
        /// </summary>
        private const string TierBenefitMultiplierKey = "tier_";
        private const string BenefitNameMultiplierKey = "benefitName";
        private const string HighlightCellKey = "highlight_";
        private const string MultiplierPercentKey = "loyalty.benefits.cell.multiplier";
        /// <summary>
        /// Shown in place of a percentage when a tier has the benefit but no positive multiplier.
        /// </summary>
        private const string TierBenefitEnabledText = "●";

        [SerializeField]
        private bool isTooltipEnabled;

        /// <summary>
        /// Note: we use EmptyCancelable here to avoid a null check in OnDestroy(),
        /// since it is possible for OnDestroy() to get called before Start()
        /// has had a chance to create loyaltyFeatureRequest.
        /// </summary>
        private ICancelable loyaltyFeatureRequest = EmptyCancelable.Instance;

        protected override void Awake()
        {
            shouldRefreshOnEnable = false; // OnEnable calls done after object pool does LeftAnchor, etc.
            base.Awake();
        }

        private void Start()
        {
            loyaltyFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<LoyaltyFeature>(
                OnLoyaltyFeatureLoaded,
                OnLoyaltyFeatureFailed,
                false);
        }

        private void OnDestroy()
        {
            loyaltyFeatureRequest.Cancel();
            LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
            if (loyaltyFeature != null)
            {
                loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
            }
        }

        private void OnLoyaltyFeatureLoaded(LoyaltyFeature loyaltyFeature)
        {
            loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
            loyaltyFeature.loyaltyDataFetched += OnLoyaltyDataFetched;
            NotifyShouldRefresh(true);
        }

        private void OnLoyaltyFeatureFailed()
        {
            Log.instance.Error("LoyaltyTierBenefitsDataSource: Trying to show tier benefits with invalid loyalty feature");
        }

        private void OnLoyaltyDataFetched(bool success)
        {
            if (success)
            {
                NotifyShouldRefresh(true);
            }
        }

        private Dictionary<string, object> CreateBenefitDictionary(string benefitName, string localizedBenefitName, IList<Tier> tiers, int currentTierIndex)
        {
            Dictionary<string, object> itemContent = new Dictionary<string, object>();
            itemContent.Add(BenefitNameMultiplierKey, localizedBenefitName);
            //populate each tier's benefit
            int tierCount = tiers.Count;
            // tierNum is the list position and sets the key suffix. The highlight compares the
            // tier's own tierIndex with the player's, so the two numbers need not agree.
            for (int tierNum = 0; tierNum < tierCount; ++tierNum)
            {
                Tier currentTier = tiers[tierNum];

                // A null tier, or one with no benefits, gets neither a value key nor a highlight
                // key for its column.
                if (currentTier == null || currentTier.tierBenefits == null)
                {
                    continue;
                }

                // A tier without this benefit gets no "tier_N" key, so its column carries no
                // value.
                if (currentTier.tierBenefits.IsBenefitEnabledForTier(benefitName))
                {
                    double multiplierPercent = currentTier.tierBenefits.GetBenefitMultiplierPercent(benefitName);
                    string multiplierPercentString = MultiplierPercentKey.ZLocalize(multiplierPercent);

                    // make enabled and X00% the same for consistency since we don't have the full locale for all three
                    if (multiplierPercent <= 0)
                    {
                        multiplierPercentString = TierBenefitEnabledText;
                    }

                    string dictionaryKey = GetDictionaryKey(TierBenefitMultiplierKey, tierNum);
                    itemContent.Add(dictionaryKey, multiplierPercentString);
                }

                // Added for every usable tier, and true only for the player's current tier.
                string tierBenefitHighlightKey = GetDictionaryKey(HighlightCellKey, tierNum);

                itemContent.Add(tierBenefitHighlightKey, currentTierIndex == currentTier.tierIndex);
            }

            return itemContent;
        }

        protected override IList<CheckableDictionary> RefreshItems()
        {
            IList<CheckableDictionary> cells = new List<CheckableDictionary>();

            LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
            
            // All four pieces are needed to build a row. If any is missing, the table is emptied.
            if (loyaltyFeature == null || loyaltyFeature.GetSupportedBenefits() == null || loyaltyFeature.GetTiers() == null || loyaltyFeature.GetCurrentLoyaltyTier() == null)
            {
                return cells;
            }

            IList<Tier> tiers = loyaltyFeature.GetTiers();
            int currentTierIndex = loyaltyFeature.GetCurrentLoyaltyTier().tierIndex;

            // One row per supported benefit, in the dictionary's enumeration order.
            foreach (string benefitName in loyaltyFeature.GetSupportedBenefits().Keys)
            {
                SupportedBenefit supportedBenefit = loyaltyFeature.GetSupportedBenefits()[benefitName];
                
                if (supportedBenefit == null)
                {
                    continue;
                }

                string benefitLocalizedName = supportedBenefit.benefitLocalizedName;

                // The benefit name is needed to look up each tier's multiplier, so unnamed entries
                // are skipped.
                if (string.IsNullOrEmpty(benefitName))
                {
                    continue;
                }

                Dictionary<string, object> itemContent = CreateBenefitDictionary(benefitName, benefitLocalizedName, tiers, currentTierIndex);

                // The cell always gets the enabled flag. The tooltip payload is added only when
                // isTooltipEnabled is set in the inspector.
                if (isTooltipEnabled)
                {
                    itemContent.Add(LoyaltyTooltipController.IsTooltipEnabledKey, true);
                    itemContent.Add(LoyaltyTooltipController.ToolTipKey, supportedBenefit.tooltip);
                } 
                else 
                {
                    itemContent.Add(LoyaltyTooltipController.IsTooltipEnabledKey, false);
                }

                CheckableDictionary checkableDictionary = new CheckableDictionary(itemContent);
                cells.Add(checkableDictionary);
            }

            return cells;
        }

        private string GetDictionaryKey(string key, int tierIndex)
        {
            // Converts the zero-based position to one-based: position 0 with "tier_" gives
            // "tier_1".
            return string.Format("{0}{1}", key, tierIndex + 1);
        }
    }
}
