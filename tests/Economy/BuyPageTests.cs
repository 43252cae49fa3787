using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J50: the chips button's sale leads on to the buy page, whose cells are the server's packs
    /// that the app store lists; a tap on one buys it from the store, and the server refuses the
    /// store's receipt, which it can't verify: nothing is granted.
    /// </summary>
    public class BuyPageTests : EconomyStartTestBase
    {
        [Fact]
        public void BuyingAListedPackEndsInTheServersRefusal()
        {
            TapGuestLoginToChipsButton();
            // The store lists only what a test makes it sell; the receipt is paid but unverifiable.
            global::Economy.EconomyManager.GetInstance().SetTestPurchase(new global::Economy.StoreReceipt("chips_pack_2",
                new global::Economy.Price(4.99m, "USD"), "transaction-1", "receipt", "signature", Guest().zid));

            TapToBuyPage();
            WaitForText("$500,000");
            long chipsBefore = Guest().chips;
            Assert.Contains("USD 4.99", Labels());
            Assert.Null(Find("ChipsTab"));
            Tap("Products/BuyPageItem");
            Assert.True(EngineHost.RunUntil(() => RequestsTo("Payments_VerifyPurchase") == 1, 10f), "the receipt was not sent");
            EngineHost.RunUntil(() => false, 1f);
            Assert.Equal(chipsBefore, Guest().chips);
            Assert.NotNull(Find("BuyPagePopup(Clone)"));
        }
    }
}
