/*
 * Tracks clicks on a new buyer pricing item. The phylum comes from the cell dictionary and the
 * family comes from the selected item's pid. UpdateFromDictionary must run before a click so that
 * the phylum is set; if the entry is missing, the phylum stays null.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.Payments
{
    public class NewBuyerItemCreatorButton : BuyPageItemCreatorButton
    {
        public const string phylumKey = "zTrackPhylum";

        private string phylum;

        public override void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            base.UpdateFromDictionary(dictionary);

            // The null default means a dictionary without the entry clears any phylum from an
            // earlier update.
            phylum = dictionary.GetString(phylumKey, null);
        }

        protected override void TrackItemSelection()
        {
            bool shouldFailZTrack = false;

            string fakeCounter = "flow";
            string fakeSubcat = null;
            string fakeKingdom = "popup_dialog";
            string fakePhylum = phylum;
            string fakeClass = "new_buyer_pricing";
            string fakeFamily = "iap_package type";
            string fakeGenus = "click";

            // With no item, the event goes to the failure report and family keeps its default
            // "iap_package type"; otherwise family becomes the pid, e.g. pid "chips_10" sends
            // family "chips_10".
            if(purchaseableItem == null)
            {
                Singleton<Log>.instance.Error("PurchaseableItem not set in BuyPageItemCreatorButton TrackItemSelection");
                shouldFailZTrack = true;
            }
            else
            {
                fakeFamily = purchaseableItem.pid;
            }

            if(shouldFailZTrack)
            {
                ZTrackPhpWrapper
                    .FailedToMakeZTrackCall(
                        counter: fakeCounter, 
                        subcat: fakeSubcat, 
                        kingdom: fakeKingdom, 
                        phylum: fakePhylum, 
                        zClass: fakeClass, 
                        family: fakeFamily, 
                        genus: fakeGenus);
            }
            else
            {
                // Only the success path uses the wrapper instance; the failure report is a static
                // call that receives the same values.
                Singleton<ZTrackPhpWrapper>
                    .instance
                    .AppendCounter(
                        counter: fakeCounter, 
                        subcat: fakeSubcat, 
                        kingdom: fakeKingdom, 
                        phylum: fakePhylum, 
                        zClass: fakeClass, 
                        family: fakeFamily, 
                        genus: fakeGenus);
            }
        }
    }
}
