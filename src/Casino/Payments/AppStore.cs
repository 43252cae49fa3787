using Wellezo.Casino.Auth;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Payments
{
    /*
     
    An abstract base class for platform-specific implementations of an app store that loads the product
    catalog and handles purchases.
    
    */
    public abstract class AppStore
    {
        #region Constants

        public const string Channel = "AppStore";
        #endregion

        #region Properties
        /// <summary>
        /// Set by platform subclasses; this base never assigns it.
        /// </summary>
        public global::Economy.PurchaseProcessingMode purchaseProcessingMode { get; protected set; }
        #endregion

        #region Life Cycle
        protected AppStore() { }
        #endregion

        #region Interface
        /// <summary>
        /// Returns nothing. The catalog arrives later through PurchaseManager once the feature has
        /// loaded and refreshed.
        /// </summary>
        public void GetProducts()
        {
            CasinoApp.instance.features.Request<SaleItemsFeature>("SaleItemsFeature", OnFeatureInitialized);
        }

        /// <summary>
        /// Informs the app store that the user has logged out.
        /// </summary>
        /// <param name="user">The user object that was logged out.</param>
        public abstract void OnLogout(User user);

        /// <summary>
        /// Starts the purchase of the given item.
        /// </summary>
        /// <param name="purchaseableItem">The purchaseable item to purchase.</param>
        /// <param name="quantity">The quantity of items to purchase.</param>
        public abstract void Purchase(PurchaseableItem purchaseableItem, uint quantity = 1);

        /// <summary>
        /// Method to test if the app store is ready to allow purchases.
        /// </summary>
        /// <returns>bool True if app store is ready to allow purchases.</returns>
        public virtual bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// Curious to know if a given product ID is actually in the shop?
        /// </summary>
        /// <param name="productId">ID of the product you want to know about.</param>
        /// <returns>True if product is definitive valid.</returns>
        public abstract bool IsProductInCatalog(string productId);

        /// <summary>
        /// Gets the localized price for the requested product in the current store
        /// </summary>
        /// <param name="productId">The product sku</param>
        /// <returns>Returns the price, i.e. $0.99 or a substitute non-localized price if the store cannot be accessed</returns>
        public abstract string GetPriceInStoreLocale(string productId);

        /// <summary>
        /// Counterpart of GetPriceInStoreLocale, returning the price as a Price object instead of a
        /// string.
        /// </summary>
        public abstract Price GetPriceDetailsInStorelocale(string productId);
        #endregion Interface

        #region Private Methods
        /// <summary>
        /// Function called for featured initialized to request and store products catalog.
        /// </summary>
        /// <param name="feature">Feature containing the productCatalog.</param>
        private void OnFeatureInitialized(SaleItemsFeature feature)
        {
            // The catalog is saved to the model before OnGetProducts runs, so listeners notified
            // there can read it from the model.
            feature.RefreshProductList(() => {
                CheckableDictionary productCatalog = feature.productCatalog;
                Singleton<PurchaseManager>.instance.SaveProductsToModel(productCatalog);
                Singleton<PurchaseManager>.instance.OnGetProducts(productCatalog);
            });
        }
        #endregion
    }
}
