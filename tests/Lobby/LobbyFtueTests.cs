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
            // An arrow shows over each enabled card of the first three from the left; the
            // competition events card, disabled, may be one of them once its events are in.
            Assert.True(EngineHost.RunUntil(() => Find("FtueArrows/Arrow1") != null || Find("FtueArrows/Arrow2") != null || Find("FtueArrows/Arrow3") != null, 20f),
                "no arrow showed over the cards");
        }
    }
}
