using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.Auth;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J25: a new player's lobby opens with the welcome grant; claiming it gives the chips once
    /// (the wallet counts up to the new total) and marks it seen; closing it shows the arrows
    /// over the cards.
    /// </summary>
    public class LobbyFtueTests : LobbyTestBase
    {
        [Fact]
        public void WelcomeGrantIsClaimedOnceAndTheArrowsShowTheCards()
        {
            TapGuestLoginToWelcome();
            WaitForText("Claim $10,000");
            Tap(FtuePopup + "/Content/ClaimButton");
            WaitForText("$30,000");
            Assert.True(EngineHost.RunUntil(() => guest.ftueSeen.ContainsKey("appEntryGrantPopup"), 10f), "the grant was not marked seen");
            Assert.Equal(StandIn.GameState.StartingChips + StandIn.Web.AjaxService.WelcomeGrant, guest.chips);
            Assert.Equal(guest.chips, ((PokerUserData)CasinoApp.instance.user.userData).totalChips);

            Tap(FtuePopup + "/Content/CloseButton");
            WaitFor("FtueArrows/Arrow1");
        }
    }
}
