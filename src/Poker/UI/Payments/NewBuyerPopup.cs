/*
 * Shows the new buyer offer popup, records its view, click and close events, and closes itself
 * when a purchase completes. Awake subscribes to PurchaseManager.purchaseCompleted and OnDestroy
 * unsubscribes, so the handler lives only as long as the popup. Every event uses the same counter,
 * kingdom and class. Only the genus differs between events, and only clicks also carry a family.
 */
using Wellezo.Casino;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;


namespace Wellezo.Poker.UI.Payments
{
    public class NewBuyerPopup : Popup
    {
        public void Awake()
        {
            Singleton<PurchaseManager>.instance.purchaseCompleted += OnPurchaseCompleted;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Singleton<PurchaseManager>.instance.purchaseCompleted -= OnPurchaseCompleted;

            base.OnDestroy();
        }

        /// <summary>
        /// Dismisses on every completed purchase without checking any of the purchase details.
        /// </summary>
        private void OnPurchaseCompleted(
            long chipAmount,
            long goldAmount,
            long loyaltyPoints,
            long quantity,
            PurchaseableItem.ProductType productType,
            string purchasedItemId,
            PurchaseableItem item)
        {
            Dismiss();
        }

        private const string ZTrackCounter = "flow";
        private const string ZTrackKingdom = "popup_dialog";
        private const string ZTrackClass = "new_buyer_pricing";

        private const string ZTrackFamilyMoreChips = "more_chips";
        private const string ZTrackGenusView = "view";
        private const string ZTrackGenusClick = "click";
        private const string ZTrackGenusClose = "close";

        /// <summary>
        /// Each time the popup is displayed, a view event is recorded under the popup's phylum.
        /// </summary>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            Track(ZTrackGenusView);

            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// Records the click with family more_chips; this handler does not dismiss the popup.
        /// </summary>
        public void OnBuyPageButtonClick()
        {
            Track(ZTrackGenusClick, ZTrackFamilyMoreChips);
        }

        public void OnCancelClick()
        {
            Track(ZTrackGenusClose);
            Dismiss();
        }

        /// <summary>
        /// family defaults to null, so view and close events are sent without a family.
        /// </summary>
        private void Track(string genus, string family = null)
        {
            string phylum = GetZTrackPhylum();

            // A null phylum sends the event to the failure report instead of the counter; both
            // paths pass the same values.
            if(phylum == null)
            {
                ZTrackPhpWrapper
                    .FailedToMakeZTrackCall(
                        counter: ZTrackCounter,
                        subcat: null,
                        kingdom: ZTrackKingdom,
                        phylum: phylum,
                        zClass: ZTrackClass,
                        family: family,
                        genus: genus);
            }
            else
            {
                Singleton<ZTrackPhpWrapper>
                    .instance
                    .AppendCounter(
                        counter: ZTrackCounter,
                        subcat: null,
                        kingdom: ZTrackKingdom,
                        phylum: phylum,
                        zClass: ZTrackClass,
                        family: family,
                        genus: genus);
            }
        }
    }
}
