/*
 * Loads the poker shop catalog by sending PokerGetSaleItemsRequest with the current store's
 * processing mode. A response is accepted only when its ChipProductsResponse "res" block and its
 * GetTextsResponse block are both non-empty. On success the feature fills buyPageDetails, the
 * product catalog grouped by version, the flat list of product ids and the headline and byline
 * texts, then hands off to the base class.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Poker.Features.Payments
{
    [PokerFeature("SaleItemsFeature")]
    public class PokerSaleItemsFeature : SaleItemsFeature
    {
        // Response Data Keys
        private const string ChipProductsResponseKey = "ChipProductsResponse";
        private const string ProductsKey = "products";
        private const string PurchaseTextKey = "GetTextsResponse";
        private const string HeadlineTextChipsKey = "buy_page_title_chips";
        private const string BylineTextChipsKey = "buy_page_subtitle_chips";
        private const string HeadlineTextGoldKey = "buy_page_title_gold";
        private const string BylineTextGoldKey = "buy_page_subtitle_gold";
        private const string HeadlineTextOutOfChipsKey = "buy_page_title_out_of_chips";
        private const string BylineTextOutOfChipsKey = "buy_page_subtitle_out_of_chips";
        private const string HeadlineTextJumpBustOutKey = "buy_page_title_jump_poker_out_of_chips";
        private const string BuyPageDetailsKey = "buy_page_details";

        /// <summary>
        /// Must name the same versions PokerGetSaleItemsRequest asks for. A version the server
        /// omits is skipped, and one the server sends but this list lacks is never read.
        /// </summary>
        private static readonly string[] ProductVersionList =
        {
            "chip_products",
            "gold_products",
            "ftb_rtl",
        };

        public string HeadlineTextChips { get; private set; }
        public string HeadlineTextGold { get; private set; }
        public string HeadlineTextOutOfChips { get; private set; }
        public string HeadlineTextJumpBustOut { get; private set; }

        public string BylineTextChips { get; private set; }
        public string BylineTextGold { get; private set; }
        public string BylineTextOutOfChips { get; private set; }

        public BuyPageDetails buyPageDetails { get; private set; }

        /// <summary>
        /// Every product id in the catalog, in version order and then list order. It is empty, not
        /// null, once a success has been handled.
        /// </summary>
        public string[] productIdentifierList { get; private set; }
        
        protected override AjaxRequest GetRequest()
        {
            Economy.PurchaseProcessingMode iapStore = Singleton<PurchaseManager>.instance.appStore.purchaseProcessingMode;
            return new PokerGetSaleItemsRequest(iapStore);
        }
        
        protected override bool ValidateResponse(AjaxResponse response)
        {
            // check to see if the response is valid to start with before
            // checking on the response contents
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            // Each check returns early, and an empty dictionary counts as invalid just like a
            // missing one.
            CheckableDictionary chipProductsResponse = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ChipProductsResponseKey);
            
            // if the chipProductsResponse data is invalid simply return false
            if (chipProductsResponse == null || chipProductsResponse.Count <= 0)
            {
                return false;
            }

            // Only the top of the products block is checked here; HandleProducts tolerates missing
            // versions or product lists.
            CheckableDictionary resData = chipProductsResponse.GetDictionaryCheckable<CheckableDictionary>("res");
            
            // the results of the response also must not be null or empty
            if (resData == null || resData.Count <= 0)
            {
                return false;
            }

            CheckableDictionary purchaseTextResponse = response.responseData.GetDictionaryCheckable<CheckableDictionary>(PurchaseTextKey);
            
            // the text response must not be null or empty
            if (purchaseTextResponse == null || purchaseTextResponse.Count <= 0)
            {
                return false;
            }

            return true;
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // No null checks are needed here because ValidateResponse already required both
            // dictionaries. The base HandleSuccess runs only after every property has been set.
            CheckableDictionary chipProductsResponse = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ChipProductsResponseKey);
            CheckableDictionary chipProductsResponseData = chipProductsResponse.GetDictionaryCheckable<CheckableDictionary>("res");
            
            // Handle the buy page display details
            HandleBuyPageDetails(chipProductsResponseData);

            // Handle the products data
            HandleProducts(chipProductsResponseData);
            
            CheckableDictionary getTextsResponse = response.responseData.GetDictionaryCheckable<CheckableDictionary>(PurchaseTextKey);
            
            // Handle the purchase flow text
            HandleText(getTextsResponse);

            // complete the response handling
            base.HandleSuccess(response);
        }

        private void HandleProducts(CheckableDictionary data)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            List<string> variableProductIdentifiers = new List<string>();
            
            // With null data, the catalog and id list are still replaced, by empty ones.
            if (data != null)
            {
                // Walking the fixed list keeps a stable order. For example, chip_products with 2
                // products, gold_products absent and ftb_rtl with 1 product give catalog keys
                // chip_products and ftb_rtl and 3 ids.
                foreach (string productVersionIndex in ProductVersionList)
                {
                    CheckableDictionary productTypeData = data.GetDictionaryCheckable<CheckableDictionary>(productVersionIndex);    
                    
                    // the product version data must be valid 
                    if (productTypeData == null)
                    {
                        continue;
                    }
                    
                    CheckableDictionary productResponse = productTypeData.GetDictionaryCheckable<CheckableDictionary>("res");        
                    
                    // the response of the product type must be valid
                    if (productResponse == null)
                    {
                        continue;
                    }
                    
                    CheckableList productList = productResponse.GetArrayCheckable<CheckableList>(ProductsKey);
                    
                    // and the list of products available must not be missing
                    if (productList == null)
                    {
                        continue;
                    }
                    
                    IList<object> productCatalog = new List<object>(); 
                    
                    // Inserting at i into a list that grows by one each pass appends, so the
                    // catalog keeps the server's product order.
                    for (int i = 0, length = productList.Count; i < length; i++)
                    {
                        PurchaseableItem item = PurchaseableItem.FromProductDictionary(productList.GetDictionaryCheckable<CheckableDictionary>(i));

                        productCatalog.Insert(i, item);
                        // An id that appears under several versions is added each time.
                        variableProductIdentifiers.Add(item.pid);
                    }
                    
                    // Add throws on a repeated key; the version list holds distinct entries, so
                    // each key is added once.
                    dictionary.Add(productVersionIndex, productCatalog);
                }
            }
            
            // Replaces the whole catalog on every success.
            this.productCatalog = new CheckableDictionary(dictionary);
            productIdentifierList = variableProductIdentifiers.ToArray();
        }

        private void HandleText(CheckableDictionary data)
        {
            // Null text data keeps the previous values; a missing key becomes an empty string.
            if (data == null)
            {
                return;
            }
            
            HeadlineTextChips = data.GetString(HeadlineTextChipsKey, string.Empty);
            BylineTextChips = data.GetString(BylineTextChipsKey, string.Empty);
            HeadlineTextGold = data.GetString(HeadlineTextGoldKey, string.Empty);
            BylineTextGold = data.GetString(BylineTextGoldKey, string.Empty);
            HeadlineTextOutOfChips = data.GetString(HeadlineTextOutOfChipsKey, string.Empty);
            BylineTextOutOfChips = data.GetString(BylineTextOutOfChipsKey, string.Empty);
            HeadlineTextJumpBustOut = data.GetString(HeadlineTextJumpBustOutKey, string.Empty);
        }
        
        private void HandleBuyPageDetails(CheckableDictionary data)
        {
            if (data == null)
            {
                return;
            }

            CheckableDictionary buyPageData = data.GetDictionaryCheckable<CheckableDictionary>(BuyPageDetailsKey);

            // A null lookup result still produces a BuyPageDetails, with null strings and false
            // flags.
            buyPageDetails = new BuyPageDetails(buyPageData);
        }
    }
}
