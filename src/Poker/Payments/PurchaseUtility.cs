/*
 * Starts a purchase of an item. It returns false when the item is null or a purchase is already in
 * progress; otherwise it shows the in-progress popup and hands the item to the purchase manager
 * asynchronously.
 */
using Wellezo.Casino;
using Wellezo.Casino.Payments;

namespace Wellezo.Poker.Payments
{  
    public sealed class PurchaseUtility
    {
        #region Public Methods
        
        public static bool PurchaseItem(PurchaseableItem item)
        {
            if (item == null)
            {
                Singleton<Log>.instance.Error("PurchaseUtility.PurchaseItem: item is null");
                return false;
            }

            if (Singleton<PurchaseManager>.instance.IsPurchaseInProgress())
            {
                return false;
            }

            Singleton<PokerRouter>.instance.ShowPurchaseInProgressPopup();

            Singleton<PurchaseManager>.instance.PurchaseAsync(item);

            // True only means the purchase was started, not that it completed.
            return true;
        }
        #endregion
    }
}
