using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J51: the chips button opens the server's sale (its packs at twice the chips); a pack goes
    /// to the app store, which answers unpaid, and the sale closes with nothing granted. The
    /// buy page offers the spin-to-win wheel on its pack.
    /// </summary>
    public class CustomSaleTests : EconomyStartTestBase
    {
        [Fact]
        public void SalePackEndsUnpaidAndSpinToWinIsOffered()
        {
            TapGuestLoginToChipsButton();

            Tap("GetChipsButton");
            WaitForText("Double chips");
            long chipsBefore = Guest().chips;
            Assert.Contains("$200,000", Labels());
            Assert.Contains("Was $100K", Labels());
            Tap("Pack0");
            Assert.True(EngineHost.RunUntil(() => Find("CustomizedSalePopup(Clone)") == null, 10f), "the sale stayed open");
            Assert.Equal(0, RequestsTo("CustomSale_ItemPurchased"));
            Assert.Equal(chipsBefore, Guest().chips);

            TapToBuyPage();
            WaitForText("Spin to win up to 300% more chips");
        }
    }
}
