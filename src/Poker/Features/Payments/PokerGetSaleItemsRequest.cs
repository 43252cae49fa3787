/*
 * Builds the sale items request with four parameters: the product versions to fetch, the chip
 * resolution lever value (0 when the lever is unset), the purchase text keys and the store's
 * processing mode. The parameterless form uses the static lists, which must cover the versions and
 * text keys PokerSaleItemsFeature reads back.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Features.Payments
{
    public class PokerGetSaleItemsRequest : GetSaleItemsRequest
    {
        private const string ChipResolutionLeverKey = "feature.UnifiedClient.ChipResolution";

        private static readonly string[] ProductVersionList =
        {
            "chip_products",
            "gold_products",
            "ftb_rtl",
        };

        private static readonly string[] PurchaseTextKeys =
        {
            "buy_page_title_chips",
            "buy_page_subtitle_chips",
            "buy_page_title_gold",
            "buy_page_subtitle_gold",
            "buy_page_title_out_of_chips",
            "buy_page_subtitle_out_of_chips",
            "buy_page_title_jump_poker_out_of_chips", 
        };

        /// <summary>
        /// Without an argument, the store mode defaults to PurchaseProcessingMode.None.
        /// </summary>
        public PokerGetSaleItemsRequest(Economy.PurchaseProcessingMode iapStore = Economy.PurchaseProcessingMode.None)
            : this(ProductVersionList, PurchaseTextKeys, iapStore) {}

        public PokerGetSaleItemsRequest(string[] productVersionList,
                                        string[] purchaseTextKeys,
                                        Economy.PurchaseProcessingMode iapStore)
        {
            AddParameter("productVersionList", productVersionList);
            // The lever is read once, when the request is constructed.
            AddParameter("chipResolution", CasinoApp.instance.levers.Get(ChipResolutionLeverKey, 0));
            AddParameter("purchaseTextKeys", purchaseTextKeys);
            AddParameter("iapStore", iapStore);
        }
    }
}
