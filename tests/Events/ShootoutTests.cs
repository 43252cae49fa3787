using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J65 by taps: the Shootout card tells a guest its buy-in title; its popup shows the event and its rules, and Play seats the
    /// guest at a round 1 table of the shootout for its buy-in.
    /// </summary>
    public class ShootoutTests : TournamentsTestBase
    {
        [Fact]
        public void ShootoutPopupsPlaySeatsTheGuestAtTheFirstRoundForItsBuyIn()
        {
            TapGuestLogin();
            Assert.Equal("Buy-in", Find("ShootoutCard/AmountTitle").GetComponent<UILabel>().text);
            Assert.Equal("Shown to Facebook players", Find("ShootoutCard/Amount").GetComponent<UILabel>().text);
            Tap("ShootoutCard/Edit");
            WaitFor("ShootoutPlayNowPopup(Clone)/Main/PlayNow");
            Assert.Contains(Labels(), l => l.StartsWith("Beat the table in three rounds"));
            Tap("ShootoutPlayNowPopup(Clone)/Info");
            WaitForText("The last player with chips at each table goes on");
            Tap("ShootoutPlayNowPopup(Clone)/Info");
            Tap("ShootoutPlayNowPopup(Clone)/Main/PlayNow");

            WaitForScreen("HoldemScreen");
            Assert.True(EngineHost.RunUntil(() => IsSeatedAt("shootout"), 10f), "the guest was not seated at a shootout");
            Assert.Equal(1, StandIn.GameState.instance.GetRoom(Guest.roomId).round);
            Assert.Equal(StandIn.GameState.StartingChips - StandIn.Web.AjaxService.ShootoutBuyIns[0], Guest.chips);
            Assert.Null(Find("ShootoutPlayNowPopup(Clone)"));
        }
    }
}
