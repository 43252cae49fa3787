/*
 * Wraps a store item as a custom-sale package. It exposes the item's id, and a display dictionary
 * built once from the item's prices, quantities and texts. It turns a grant request into a store
 * purchase. RequestGrantAsync subscribes to the purchase manager's failed, canceled and completed
 * events before starting the purchase. Whichever event arrives first unsubscribes all three and
 * reports the grant result through NotifyGrantResult. On completion it also tells the server which
 * sale was bought, then passes on the server's answer about whether the sale is still valid.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Network;
using Wellezo.Poker.Payments;

namespace Wellezo.Poker.Features.CustomSale
{
    public sealed class PurchasablePackage : CustomSalePackage
    {
        private readonly PurchaseableItem purchasableItem;
        /// <summary>
        /// Built on the first GetPackageData call and returned on every later call, so changes to
        /// the item after that are not shown.
        /// </summary>
        private CheckableDictionary dataCache;

        public PurchasablePackage(string saleType, PurchaseableItem item)
            : base(saleType)
        {
            // A null item is only logged, and the package is still built. GetPackageId,
            // GetPackageData and RequestGrantAsync each handle the null case themselves.
            if (item == null)
            {
                Log.instance.Error("PurchasablePackageItem: invalid purchasable item!");
            }

            purchasableItem = item;
            dataCache = null;
        }

        public override PackageType GetPackageType()
        {
            return PackageType.PurchasablePackage;
        }

        public override string GetPackageId()
        {
            return purchasableItem == null ? string.Empty : purchasableItem.pid;
        }

        public override CheckableDictionary GetPackageData()
        {
            if (purchasableItem == null)
            {
                return null;
            }

            if (dataCache != null)
            {
                return dataCache;
            }

            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add(SaleItemKey, this);
            // The badge toggle is true only when glow text exists, but the discount text is added
            // either way, possibly null or empty.
            dictionary.Add(BadgeToggleKey, !string.IsNullOrEmpty(purchasableItem.glow));
            dictionary.Add(DiscountTextKey, purchasableItem.glow);
            if (!string.IsNullOrEmpty(purchasableItem.banner))
            {
                dictionary.Add(BannerTextKey, purchasableItem.banner);
            }

            string oldPriceText;
            string locKey;
            // When the quantity is unchanged, the strike-through text is the old localized price;
            // otherwise it is the old quantity in short currency form. For example, quantity 1000
            // with oldQuantity 800 takes the else branch and formats 800 under the old-quantity
            // key.
            bool hasSameQuantity = (purchasableItem.quantity == purchasableItem.oldQuantity);
            if (hasSameQuantity)
            {
                oldPriceText = purchasableItem.localizedOldPrice;
                locKey = OldPriceDescriptionLocKey;
            }
            else
            {
                oldPriceText = StringFormatUtility.FormatLongForShortCurrency(purchasableItem.oldQuantity);
                locKey = OldQuantityDescriptionLocKey;
            }

            string oldPriceDescriptionText = locKey.ZLocalize(oldPriceText);
            dictionary.Add(OldPriceKey, oldPriceDescriptionText);
            dictionary.Add(SalePriceKey, purchasableItem.localizedPrice);
            dictionary.Add(QuantityKey, purchasableItem.displayName);
            dictionary.Add(BundleItemsKey, purchasableItem.bundleItems);

            dataCache = new CheckableDictionary(dictionary);
            return dataCache;
        }

        protected override void RequestGrantAsync()
        {
            if (purchasableItem == null)
            {
                Log.instance.Error("PurchasablePackage.RequestGrantAsync: invalid purchasableItem!");
                NotifyGrantResult(false, GrantType.Unknown, 0, null);
                return;
            }

            // Subscribing before PurchaseItem means a result raised during that call would still
            // be caught.
            SubscribeToPurchaseEvent();
            PurchaseUtility.PurchaseItem(purchasableItem);
        }

        private void SubscribeToPurchaseEvent()
        {
            // Removing first stops a repeated grant request from registering the handlers twice;
            // removing a handler that was never added has no effect.
            UnsubscribeFromPurchaseEvent();

            PurchaseManager purchaseManager = Singleton<PurchaseManager>.instance;
            purchaseManager.purchaseFailed += OnPurchaseFailed;
            purchaseManager.purchaseCanceled += OnPurchaseCanceled;
            purchaseManager.purchaseCompleted += OnPurchaseCompleted;
        }

        private void UnsubscribeFromPurchaseEvent()
        {
            PurchaseManager purchaseManager = Singleton<PurchaseManager>.instance;
            purchaseManager.purchaseFailed -= OnPurchaseFailed;
            purchaseManager.purchaseCanceled -= OnPurchaseCanceled;
            purchaseManager.purchaseCompleted -= OnPurchaseCompleted;
        }

        private void OnPurchaseFailed(PurchaseableItem purchaseItem, string message, Dictionary<string, string> failureDetails)
        {
            // Failure and cancel both report a failed grant with no type or quantity.
            UnsubscribeFromPurchaseEvent();
            NotifyGrantResult(false, GrantType.Unknown, 0, null);
        }

        private void OnPurchaseCanceled(PurchaseableItem purchaseItem)
        {
            UnsubscribeFromPurchaseEvent();
            NotifyGrantResult(false, GrantType.Unknown, 0, null);
        }

        private void OnPurchaseCompleted(long chipAmount,
                                         long goldAmount,
                                         long loyaltyPoints,
                                         long quantity,
                                         PurchaseableItem.ProductType productType,
                                         string purchaseItemId,
                                         PurchaseableItem item)
        {

            UnsubscribeFromPurchaseEvent();
            // The server notification runs alongside the grant result below, which is reported
            // without waiting for the response.
            CustomSalePurchasedRequest request = new CustomSalePurchasedRequest(this.saleType);
            request.Send(null, HandleSuccessfulPurchaseRequest, null);

            // Chip and bundle products report the chip amount, and gold products report the gold
            // amount. Any other product type still reports success, as Unknown with quantity 0.
            var grantType = GrantType.Unknown;
            long grantQuantity = 0;
            if (productType == PurchaseableItem.ProductType.PurchaseableItem)
            {
                grantType = GrantType.Chips;
                grantQuantity = chipAmount;
            }
            else if(productType == PurchaseableItem.ProductType.GoldProduct)
            {
                grantType = GrantType.Gold;
                grantQuantity = goldAmount;
            }
            else if(productType == PurchaseableItem.ProductType.BundleProduct)
            {
                grantType = GrantType.Bundle;
                grantQuantity = chipAmount;
            }

            NotifyGrantResult(true, grantType, grantQuantity, null);
        }

        private void HandleSuccessfulPurchaseRequest(AjaxResponse response)
        {
            // A missing isSaleStillValid is read as true and a missing source as an empty string,
            // and both are passed to the sale feature.
            var isSaleStillValid = response.responseData.GetBool("isSaleStillValid", true);
            var source = response.requestData.GetString("source", string.Empty);
            BaseCustomizedSaleFeature.NotifySaleValidityChange(isSaleStillValid, source);
        }
    }
}
