using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J53: the chips button's free pill shows the day's drip waiting; the tap that opens the
    /// store collects it, the pill goes and the buy page shows the drip in its banner.
    /// </summary>
    public class DailyDripTests : EconomyStartTestBase
    {
        [Fact]
        public void TapOnTheFreePillCollectsTheDrip()
        {
            TapGuestLoginToChipsButton();
            long chipsBefore = Guest().chips;

            Tap("GetChipsButton");
            Assert.True(EngineHost.RunUntil(() => Find("GetChipsButton/PillFree") == null, 10f), "the free pill stayed");
            Assert.True(Guest().dailyDripClaimed);
            Assert.Equal(chipsBefore + StandIn.Web.EpService.DailyDripChips, Guest().chips);

            Tap("CustomizedSalePopup(Clone)/BuyPageButton");
            WaitFor("BuyPagePopup(Clone)/MarketingBanner/BuyPageDailyDripItem(Clone)");
        }
    }
}
