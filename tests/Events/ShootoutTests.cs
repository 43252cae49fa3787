using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J65 by taps: the Shootout card tells a guest where its buy-in shows; its popup shows the event and its rules, and Play seats the
    /// guest at a round 1 table of the shootout for its buy-in; back in the lobby, the week's
    /// competition event (this shootout) offers to skip to round 2 for gold, which seats the guest
    /// there.
    /// </summary>
    public class ShootoutTests : TournamentsTestBase
    {
        [Fact]
        public void ShootoutPopupsPlaySeatsTheGuestAtTheFirstRoundForItsBuyInAndTheEventSkipsToRoundTwoForGold()
        {
            StandIn.GameState.instance.competitionEvent = "Shootout";
            StandIn.GameState.instance.newPlayersFtueSeen.Add("holdemCard");
            TapGuestLogin();
            // The lobby builds its cards as the lobby's answers come in: the user reads the card once it shows.
            Assert.Equal("Buy-in", WaitFor("ShootoutCard/AmountTitle").GetComponent<UILabel>().text);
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

            // The back menu asks before leaving only once the table knows the guest is seated.
            WaitFor("MainPlayerChiclet");
            Tap("TableBackButton");
            Tap("00_RTLMenuButton");
            Tap("TwoButtonPopup(Clone)/LeftButton");
            WaitForScreen("LobbyScreen");
            CloseWelcome();
            Tap("CompetitionEventsCard/Content/Play");
            WaitFor("002_CompetitionEventsMainTableCell/Skip");
            Assert.Equal("Skip for 10 gold", Find("002_CompetitionEventsMainTableCell/Skip").GetComponent<UILabel>().text);
            StandIn.GameState.instance.tournamentStack = 10;
            Tap("002_CompetitionEventsMainTableCell/Skip");

            Assert.True(EngineHost.RunUntil(() => IsSeatedAt("shootout") && StandIn.GameState.instance.GetRoom(Guest.roomId).round == 2, 10f),
                "the guest was not seated at round 2");
            Assert.Equal(StandIn.GameState.StartingGold - StandIn.Web.AjaxService.ShootoutSkipGold[0], Guest.gold);

            // The guest wins the round (stacks of 10); the outro's Play again goes by the lobby room
            // to the next shootout table, which the table screen shows (once any screen load is done).
            GuestWinsNextHand();
            WaitInRealTime(() => Find("PlayAgain") != null, 40f, "no outro");
            Tap("PlayAgain");
            WaitInRealTime(() => IsSeatedAt("shootout") && StandIn.GameState.instance.GetRoom(Guest.roomId).round == 3, 10f, "play again did not seat the guest at round 3");
            WaitForScreen("HoldemScreen");
            WaitFor("TableBackButton");
        }
    }
}
