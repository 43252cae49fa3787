using Wellezo.Casino;
using System.Collections.Generic;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;

namespace Wellezo.Poker.Unity.Loyalty.DataSource
{
    /// <summary>
    /// Basic data source for feeding loyalty faq info into the DynamicTable.
    /// Attach this to an object, put a UITable and DynamicTable on that object,
    /// and set up a prefab to use for each cell.
    /// Then, in the cell prefab, your DynamicTableCellController should have
    /// UILabels for the title and body of each entry, and a UISprite
    /// that will receive the icon from the SpriteAtlas.
    /// 
    /// @see LoyaltyTierBenefitsDataSource
    /// </summary>
    public class LoyaltyFaqDataSource : DynamicPropertyDataSource
    {
        /// <summary>
        /// The cell prefab reads each entry's values under these keys, so renaming one breaks the
        /// matching label or sprite in the cell.
        /// </summary>
        private const string FaqTitleKey = "faqTitle";
        private const string FaqBodyKey = "faqBody";
        private const string FaqAtlasKey = "faqAtlas";
        private const string FaqImageKey = "faqImage";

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
            // Rows come from the callbacks below rather than on enable. Until the feature loads,
            // RefreshItems finds nothing cached and yields no rows.
            loyaltyFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<LoyaltyFeature>(
                OnLoyaltyFeatureLoaded,
                OnLoyaltyFeatureFailed,
                false);
        }

        private void OnDestroy()
        {
            // Cancel first so no load callback lands on this destroyed component, then detach the
            // handler attached in OnLoyaltyFeatureLoaded.
            loyaltyFeatureRequest.Cancel();
            LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
            if (loyaltyFeature != null)
            {
                loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
            }
        }

        protected override IList<CheckableDictionary> RefreshItems()
        {
            IList<CheckableDictionary> items = new List<CheckableDictionary>();

            LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();

            // A feature that is not cached, or a missing FAQ list, gives an empty table rather
            // than an error.
            if (loyaltyFeature == null || loyaltyFeature.GetFaqs() == null)
            {
                return items;
            }

            IList<Faq> faqs = loyaltyFeature.GetFaqs();
            foreach (Faq faq in faqs)
            {
                Dictionary<string, object> itemContent = new Dictionary<string, object>();
                itemContent.Add(FaqTitleKey, faq.headerText);
                itemContent.Add(FaqBodyKey, faq.bodyText);
                itemContent.Add(FaqAtlasKey, faq.assetAtlas);
                itemContent.Add(FaqImageKey, faq.assetSprite);
                CheckableDictionary checkableDictionary = new CheckableDictionary(itemContent);
                items.Add(checkableDictionary);
            }

            return items;
        }

        private void OnLoyaltyFeatureLoaded(LoyaltyFeature loyaltyFeature)
        {
            // Removing before adding keeps a single subscription even if this callback fires more
            // than once.
            loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
            loyaltyFeature.loyaltyDataFetched += OnLoyaltyDataFetched;
            NotifyShouldRefresh(true);
        }

        private void OnLoyaltyFeatureFailed()
        {
            Log.instance.Error("LoyaltyFaqDataSource: Trying to show tier benefits with invalid loyalty feature");
        }

        private void OnLoyaltyDataFetched(bool success)
        {
            // A failed fetch leaves the rows already shown untouched.
            if (success)
            {
                NotifyShouldRefresh(true);
            }
        }

    }

}
