using System.Linq;
using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J51: the chips button opens the server's sale (its packs at twice the chips); a pack goes
    /// to the app store, which answers unpaid, and the sale closes with nothing granted. The
    /// buy page offers the spin-to-win wheel on its pack. A player who loses all their chips at a
    /// table is offered the bust-out sale, whose free package grants its chips with a confirmation.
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
            // Back from the buy page the sale, which has no expiry, shows no timer.
            Tap("BuyPagePopup(Clone)/CloseButton");
            Assert.DoesNotContain("Ends in 00:00", Labels());
        }

        [Fact]
        public void BustOutSaleFreePackageGrantsChips()
        {
            TapGuestLogin();
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            StandIn.Room room = null;
            WaitInRealTime(() => (room = StandIn.GameState.instance.GetRoom(Guest().roomId)) != null && !room.isLobby && room.game.SeatOf(Guest().zid) != null, 20f, "a seat at the table");
            // The house holds aces; the guest goes all in and loses every chip.
            room.game.StackNextDeck(new[] { "7c", "2d", "As", "Ah", "Ad", "Kd", "9s", "4c", "3h" }
                .Select(c => new StandIn.Sfx.Card { rank = "23456789TJQKA".IndexOf(c[0]) + 2, suit = "cdhs".IndexOf(c[1]) }).ToArray());
            WaitInRealTime(() => Labels().Contains("Call $50 or raise"), 20f, "the guest's turn");
            Tap("RaiseButton");
            Tap("AllInButton");
            Tap("ConfirmRaiseButton");

            WaitInRealTime(() => Labels().Contains("Out of chips"), 20f, "the bust-out sale");
            Assert.Equal(0, Guest().chips);
            Assert.Equal("Free", Find("Pack0/SalePrice").GetComponent<UILabel>().text);
            Tap("Pack0");
            WaitInRealTime(() => Labels().Contains("Free chips!"), 10f, "the grant's confirmation");
            Assert.Contains("$5K chips", Labels());
            Assert.Equal(StandIn.Web.AjaxService.BustOutFreeGrant, Guest().chips);
            Tap("PurchaseConfirmation(Clone)/Button");
            WaitInRealTime(() => Find("PurchaseConfirmation(Clone)") == null, 10f, "the confirmation closing");
            // The guest sits down again with the chips granted.
            Tap("Seat3/SitButton");
            WaitInRealTime(() => Labels().Contains("Your chips: $5,000"), 10f, "the buy-in with the granted chips");
            Tap("BuyIn");
            WaitInRealTime(() => room.game.SeatOf(Guest().zid) != null, 10f, "a seat bought with the granted chips");
            Assert.Equal(StandIn.Web.AjaxService.BustOutFreeGrant, room.game.SeatOf(Guest().zid).stack);
        }
    }
}
