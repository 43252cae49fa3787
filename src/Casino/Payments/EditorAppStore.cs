/*
 * Implements the app store for the Unity Editor. Every purchase is reported as failed at once,
 * every product ID counts as in the catalog, and every product gets the same fixed price.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Casino.Payments
{
    public class EditorAppStore : AppStore
    {
        #region Constants
        public const string Channel = "EditorAppStore";
        #endregion

        #region Life Cycle
        public EditorAppStore() : base() { }
        #endregion

        public override void OnLogout(User user)
        {
            Singleton<Log>.instance.Channel(Channel, "OnLogout");
        }

        public override void Purchase(PurchaseableItem purchaseableItem, uint quantity = 1)
        {
            // Reports failure through PurchaseManager with the item's pid, without contacting any
            // store; quantity is ignored.
            Singleton<PurchaseManager>.instance.NotifyPurchaseFailed("Purchasing is not enabled in the Unity Editor", purchaseableItem.pid, null);
        }

        public override bool IsProductInCatalog(string productId)
        {
            return true;
        }

        public override string GetPriceInStoreLocale(string productId)
        {
            // The same string is returned for any productId, including null.
            return "$999.99";
        }

        public override Price GetPriceDetailsInStorelocale(string productId)
        {
            // Matches the string above as 999.99 in USD, whatever productId is passed.
            return new Price(999.99, "USD");
        }
    }
}
