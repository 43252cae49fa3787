/*
 * Feeds a dynamic table with one row per loyalty benefit enabled for the player's current tier.
 * Refreshes are not tied to enable; they are requested when the loyalty feature loads and after
 * each successful loyalty data fetch, and the feature's event is unsubscribed on destroy. Each row
 * dictionary carries the benefit's name, atlas, sprite, multiplier percent and cell text, plus the
 * tooltip keys read by BaseLoyaltyCellController.
 */
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Unity.Loyalty.DataSource
{
  public class LoyaltyCurrentTierBenefitsDataSource : DynamicPropertyDataSource
  {
    public const string BenefitName = "benefitName";
    public const string BenefitAtlasName = "benefitAtlasName";
    public const string BenefitSpriteName = "benefitSpriteName";
    public const string BenefitMultiplierPercent = "benefitMulpliplierPercent";
    public const string BenefitCellText = "benefitCellText";

    // this is passed down to every cell. Later it can be made more specific for every type of benefit if needed.
    public bool isTooltipEnabled;
    /// <summary>
    /// Starts as an empty cancelable so OnDestroy can cancel without a null check.
    /// </summary>
    private ICancelable loyaltyFeatureRequest = EmptyCancelable.Instance;

    protected override void Awake()
    {
      // Set before base.Awake runs, so refreshes come only from the feature callbacks below.
      shouldRefreshOnEnable = false;
      base.Awake();
    }

    public void Start()
    {
      loyaltyFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<LoyaltyFeature>(OnLoyaltyFeatureLoaded);
    }

    public void OnDestroy()
    {
      loyaltyFeatureRequest.Cancel();
      var loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
      if (loyaltyFeature != null)
      {
        loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
      }
    }

    private void OnLoyaltyFeatureLoaded(LoyaltyFeature loyaltyFeature)
    {
      // Removing before adding keeps a single subscription if this callback runs again for the
      // same feature.
      loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
      loyaltyFeature.loyaltyDataFetched += OnLoyaltyDataFetched;

      NotifyShouldRefresh(true);
    }

    private void OnLoyaltyDataFetched(bool success)
    {
      // Failed fetches keep the rows already shown.
      if (success)
      {
        NotifyShouldRefresh(true);
      }
    }

    protected override IList<CheckableDictionary> RefreshItems()
    {
      return PopulateCurrentTierBenefitsDictionary();
    }

    private IList<CheckableDictionary> PopulateCurrentTierBenefitsDictionary()
    {
      // Every failure below returns this list empty, which leaves the table with no rows.
      IList<CheckableDictionary> returnList = new List<CheckableDictionary>();

      LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
      if (loyaltyFeature == null)
      {
        Singleton<Log>.instance.Error("TierBenefitsDataSource got a null instance of loyaltyFeature while trying to populate tier benefit data source");
        return returnList;
      }
      TierBenefits currentTierBenefits = loyaltyFeature.GetCurrentTierBenefits();
      if (currentTierBenefits == null)
      {
        Singleton<Log>.instance.Error("LoyaltyCurrentTierBenefitsDataSource.currentTierBenefits: currentTierBenefits is null");
        return returnList;
      }

      IDictionary<string, SupportedBenefit> supportedBenefits = loyaltyFeature.GetSupportedBenefits();
      if (supportedBenefits == null)
      {
        Singleton<Log>.instance.Error("LoyaltyCurrentTierBenefitsDataSource.currentTierBenefits: supportedBenefits is null");
        return returnList;
      }

      // Rows follow the enumeration order of supportedBenefits. A benefit not enabled for the
      // tier, or one with a null entry, yields no row.
      foreach (KeyValuePair<string, SupportedBenefit> pair in supportedBenefits)
      {
        if (!currentTierBenefits.IsBenefitEnabledForTier(pair.Key))
        {
          continue;
        }

        if (pair.Value == null)
        {
          Singleton<Log>.instance.Error("LoyaltyCurrentTierBenefitsDataSource.currentTierBenefits: benefit value is null");
          continue;
        }

        Dictionary<string, object> data = new Dictionary<string, object>();

        data.Add(BenefitName, pair.Value.benefitLocalizedName);
        data.Add(BenefitAtlasName, pair.Value.benefitAtlasName);
        data.Add(BenefitSpriteName, pair.Value.benefitSpriteName);
        // The percent comes from the tier's benefits, keyed by the same benefit id, not from the
        // supported benefit entry.
        data.Add(BenefitMultiplierPercent, currentTierBenefits.GetBenefitMultiplierPercent(pair.Key));
        data.Add(BenefitCellText, pair.Value.benefitCellText);

        // The same flag is set on every row. When it is off, no "tooltip" key is added and the
        // cell keeps its button hidden.
        if (isTooltipEnabled)
        {
          data.Add("isTooltipEnabled", true);
          // Please pass only LoyaltyTooltip type object only, otherwise we will keep on getting the error in tooltipCellController
          data.Add("tooltip", pair.Value.tooltip);
        }
        else
        {
          data.Add("isTooltipEnabled", false);
        }

        CheckableDictionary dict = new CheckableDictionary(data);
        returnList.Add(dict);
      }

      return returnList;
    }
  }
}
