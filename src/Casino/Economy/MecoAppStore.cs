/*
 * Runs real-money purchases against the economy client. The constructor starts the client in the
 * mode the subclass picks, then reports start-up to PurchaseManager. Purchase hands the item to
 * the client with OnStoreAnswer as its callback. A receipt is sent to the server, and
 * OnReceiptVerified or OnReceiptRefused tells PurchaseManager the outcome. Both the client and
 * PurchaseManager are fetched as singletons on each use rather than kept.
 */
using System.Collections.Generic;
using System.Globalization;
using Reporting;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Economy
{
    /// <summary>
    /// An app store reached through the economy client (global::Economy.EconomyManager); the
    /// subclasses only name the platform store. A purchase goes to the store, and a paid receipt
    /// is verified by the server (Payments_VerifyPurchase) before PurchaseManager reports it
    /// complete; an unpaid answer or a refused receipt ends the purchase as failed.
    /// </summary>
    public abstract class MecoAppStore : AppStore
    {
        /// <summary>
        /// The new modifier hides the base Channel, so this class's log lines carry their own tag.
        /// </summary>
        public new const string Channel = "MecoAppStore";

        public const string ChipsKey = "chips";
        public const string GoldKey = "gold";
        public const string LoyaltyPointsKey = "loyalty_points";
        public const string FailureCodeKey = "code";

        /// <summary>
        /// Default for Purchase's quantity, and the quantity recorded on every completed purchase.
        /// </summary>
        private const int PurchaseQuantity = 1;

        protected MecoAppStore() : base()
        {
            // An abstract method called from the base constructor runs before the subclass's
            // constructor body, so an override must not rely on fields that body sets.
            purchaseProcessingMode = getPurchaseProcessingMode();
            economy.Start(purchaseProcessingMode);

            // The store reports its start-up the way store callbacks arrive, on a later frame.
            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                // Exactly one of the two notices fires, decided by whether the client reports
                // started on that later frame.
                if (economy.HasStarted())
                {
                    Singleton<PurchaseManager>.instance.NotifyStartupSuccess();
                }
                else
                {
                    Singleton<PurchaseManager>.instance.NotifyStartupFailure();
                }
            });
        }

        public abstract global::Economy.PurchaseProcessingMode getPurchaseProcessingMode();

        private global::Economy.EconomyManager economy
        {
            get
            {
                // Looked up on each access, so every call reaches whatever instance GetInstance
                // returns at that moment.
                return global::Economy.EconomyManager.GetInstance();
            }
        }

        public override bool IsReady()
        {
            return economy.HasStarted();
        }

        public override void OnLogout(User user)
        {
            Singleton<Log>.instance.Channel(Channel, "OnLogout zid={0}", user != null ? user.zid : null);
        }

        public override void Purchase(PurchaseableItem purchaseableItem, uint quantity = PurchaseQuantity)
        {
            // A null item returns before NotifyPurchaseAttempted, so PurchaseManager never hears
            // of it.
            if (purchaseableItem == null)
            {
                Singleton<Log>.instance.Error("MecoAppStore.Purchase called with a null item");
                return;
            }

            Singleton<PurchaseManager>.instance.NotifyPurchaseAttempted(purchaseableItem);
            economy.Purchase(purchaseableItem.pid, quantity, OnStoreAnswer);
        }

        public override bool IsProductInCatalog(string productId)
        {
            return economy.IsProductInCatalog(productId);
        }

        /// <summary>
        /// The store's price as "USD 0.99", or null for a product the store does not list.
        /// </summary>
        public override string GetPriceInStoreLocale(string productId)
        {
            global::Economy.Price price = economy.GetLocalizedPrice(productId);
            if (price == null)
            {
                return null;
            }
            // The invariant culture keeps a dot as the decimal mark on any device; for example,
            // currency USD with value 5 gives "USD 5.00".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", price.CurrencyCode, price.Value);
        }

        public override Price GetPriceDetailsInStorelocale(string productId)
        {
            global::Economy.Price price = economy.GetLocalizedPrice(productId);
            // Null for an unlisted product, as in GetPriceInStoreLocale.
            return price == null ? null : new Price(price);
        }

        private void OnStoreAnswer(string sku, global::Economy.StoreReceipt receipt, global::Economy.PlayerMessage refusal)
        {
            PurchaseManager purchaseManager = Singleton<PurchaseManager>.instance;
            // No receipt means no payment. A refusal supplies the message and a code entry;
            // without one, a fixed message goes out with empty details.
            if (receipt == null)
            {
                string message = refusal != null ? refusal.Text : "The store did not take payment";
                var details = new Dictionary<string, string>();
                if (refusal != null)
                {
                    details[FailureCodeKey] = refusal.Code.ToString();
                }
                Singleton<Log>.instance.Channel(Channel, "Purchase of sku={0} ended unpaid: {1}", sku, message);
                purchaseManager.NotifyPurchaseFailed(message, sku, details);
                return;
            }

            // Approval is reported before the server check, so PurchaseManager then hears either
            // complete or verification failed for the same sku.
            purchaseManager.NotifyPurchaseApprovedByAppstore(sku);

            PaymentVerificationRequest request = new PaymentVerificationRequest(receipt.TransactionId, receipt.ReceiptData,
                receipt.Signature, receipt.ReceiptUser, purchaseManager.GetTwiceIsNiceVerificationValue());
            // Both handlers capture the receipt, so its sku, price and ids are still at hand when
            // the server answers.
            request.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty,
                response => OnReceiptVerified(receipt, response),
                response => OnReceiptRefused(receipt, response));
        }

        private void OnReceiptVerified(global::Economy.StoreReceipt receipt, AjaxResponse response)
        {
            PurchaseManager purchaseManager = Singleton<PurchaseManager>.instance;
            CheckableDictionary data = response.responseData;

            // The server data goes to VerifyPurchaseResponse before the sku is marked consumed and
            // the purchase is reported complete.
            purchaseManager.VerifyPurchaseResponse(data);
            purchaseManager.NotifyPurchaseConsumed(receipt.Sku);

            // Amounts missing from the data count as 0, and these same values feed the
            // product-type fallback.
            long chips = data.GetLong(ChipsKey, 0);
            long gold = data.GetLong(GoldKey, 0);
            long loyaltyPoints = data.GetLong(LoyaltyPointsKey, 0);

            // The recorded price and ids come from the store receipt, not from the server's data.
            RealMoneyPurchase purchase = new RealMoneyPurchase(receipt.Sku, PurchaseQuantity,
                new RealMoneyPurchase.LocalizedPrice(receipt.Price.Value, receipt.Price.CurrencyCode),
                receipt.TransactionId, receipt.ReceiptData, receipt.Signature);
            purchaseManager.NotifyPurchaseComplete(chips, gold, loyaltyPoints, GetProductType(receipt.Sku, chips, gold), purchase);
        }

        private void OnReceiptRefused(global::Economy.StoreReceipt receipt, AjaxResponse response)
        {
            Singleton<Log>.instance.Warning("MecoAppStore: the server refused the receipt of sku={0}, code={1} message={2}", receipt.Sku, response.code, response.message);
            Singleton<PurchaseManager>.instance.NotifyPurchaseVerificationFailed(receipt.Sku, response.message);
        }

        /// <summary>
        /// The catalog's type for the product; for a product not in it, gold alone means a gold
        /// product and anything else chips.
        /// </summary>
        private PurchaseableItem.ProductType GetProductType(string sku, long chips, long gold)
        {
            // A linear search of the cached products, where the first non-null item whose pid
            // matches the sku wins.
            foreach (PurchaseableItem item in Singleton<PurchaseManager>.instance.GetAllCachedProducts())
            {
                if (item != null && item.pid == sku)
                {
                    return item.productType;
                }
            }

            // For example, chips 0 and gold 50 gives GoldProduct, while chips 1000 and gold 50, or
            // both 0, gives PurchaseableItem.
            return (gold > 0 && chips == 0) ? PurchaseableItem.ProductType.GoldProduct : PurchaseableItem.ProductType.PurchaseableItem;
        }
    }
}
