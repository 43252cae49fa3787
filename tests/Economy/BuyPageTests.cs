using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Payments;
using Wellezo.Poker.UI.Payments;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J50: after a login through the router the store is set up and the buy page's products come
    /// from the server; pressing a product on the buy page goes to the store, which answers
    /// unpaid, or with a receipt (set by the test) that the server cannot verify. Either way the
    /// purchase ends, its item is no longer in progress and nothing is granted.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class BuyPageTests : StoreTestBase
    {
        private static void Press(PurchaseableItem item)
        {
            BuyPageItem cell = new GameObject("BuyPageItem").AddComponent<BuyPageItem>();
            cell.SetChipProduct(item);
            cell.OnPlayPressed();
        }

        [Fact]
        public void BuyPageProductEndsUnpaidOrUnverifiedAndGrantsNothing()
        {
            PurchaseManager purchases = LogInWithStore();
            long chipsBefore = player.chips;

            string[] expected = StandIn.Web.AjaxService.ChipProducts.Concat(StandIn.Web.AjaxService.GoldProducts).Select(p => p.pid).ToArray();
            Assert.Equal(expected, purchases.GetAllCachedProducts().Select(i => i.pid));
            PurchaseableItem chips = purchases.GetAllCachedProducts()[0];
            Assert.Equal(StandIn.Web.AjaxService.ChipProducts[0].amount, chips.quantity);

            var failures = new List<string>();
            var refused = new List<string>();
            bool completed = false;
            purchases.purchaseFailed += (item, message, details) => failures.Add(details[Wellezo.Casino.Economy.MecoAppStore.FailureCodeKey]);
            purchases.purchaseVerificationFailed += (item, message) => refused.Add(item.pid);
            purchases.purchaseCompleted += (c, g, p, q, t, id, item) => completed = true;

            // The store takes no payment: the purchase fails with the store's refusal.
            Press(chips);
            RunFramesUntil(() => failures.Count == 1);
            Assert.Equal(global::Economy.EconomyManager.PurchaseNotPaidCode.ToString(), failures[0]);

            // A paid receipt goes to the server, which cannot verify it with a store and refuses.
            PurchaseableItem gold = purchases.GetAllCachedProducts().First(i => i.productType == PurchaseableItem.ProductType.GoldProduct);
            global::Economy.EconomyManager.GetInstance().SetTestPurchase(new global::Economy.StoreReceipt(gold.pid,
                new global::Economy.Price(0.99m, "USD"), "transaction-1", "receipt", "signature", player.zid));
            Press(gold);
            RunFramesUntil(() => refused.Count == 1);
            Assert.Equal(gold.pid, refused[0]);
            Assert.DoesNotContain(gold.pid, LocalStorage.instance.GetString(PurchaseManager.ItemsInProgressListStorageKey, string.Empty));

            Assert.False(completed);
            Assert.Single(failures);
            Assert.Equal(chipsBefore, player.chips);
        }
    }
}
