/*
 * Fixed vault offer: days, daily chips and product id as given, plus the store-locale price that
 * PurchaseManager returns for that product id once, at construction.
 */
using Wellezo.Casino.Payments;

namespace Wellezo.Casino.Vault
{
    public class VaultPurchaseDetails
    {
        public readonly int days;
        public readonly long dailyChips;
        public readonly string productId;
        public readonly string localizedPrice;

        public VaultPurchaseDetails(int days, long dailyChips, string productId)
        {
            this.days = days;
            this.dailyChips = dailyChips;
            this.productId = productId;

            this.localizedPrice = PurchaseManager.instance.GetPriceInStoreLocale(this.productId);
        }
    }
}
