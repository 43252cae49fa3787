using System.Collections.Generic;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J26 and J28 by taps at the table: the back menu stands the player up, an empty seat's sit
    /// button buys in through the buy-in popup, the menu's New Table moves to a table of the same
    /// stakes and its lobby entry leaves the table; a player standing at a table whose last seat
    /// another player takes is offered a new table by a banner.
    /// </summary>
    public class SeatTests : TableStartTestBase
    {
        [Fact]
        public void SitButtonBuysInThroughTheBuyInPopup()
        {
            PlayNow();
            Tap("TableBackButton");
            Tap("01_StandUpMenuButton");
            RunUntil(() => GuestSeat == null, 10f, "standing up");
            long bankroll = Guest.chips;

            Tap("Seat3/SitButton");
            WaitForLabel("Your chips: $" + bankroll.ToString("N0"));
            Assert.Equal("Buy in", Find("BuyInPopup(Clone)/Title").GetComponent<UILabel>().text);
            Tap("BuyIn");
            RunUntil(() => GuestSeat != null, 10f, "a seat");
            long buyIn = System.Math.Min(bankroll, Table.maxBuyIn);
            Assert.Equal(3, GuestSeat.number);
            Assert.Equal(buyIn, GuestSeat.stack);
            Assert.Equal(bankroll - buyIn, Guest.chips);
            WaitForLabel("You will be dealt in at the next hand");
        }

        [Fact]
        public void BannerOffersANewTableWhenTheLastSeatIsTaken()
        {
            PlayNow();
            Tap("TableBackButton");
            Tap("01_StandUpMenuButton");
            RunUntil(() => GuestSeat == null, 10f, "standing up");
            global::GameServer.Room first = Table;
            // Players of other devices sit down; with the house player they take every seat.
            List<OtherPlayer> others = new List<OtherPlayer>();
            try
            {
                while (others.Count < first.maxPlayers - 1)
                {
                    others.Add(new OtherPlayer(server, "Player " + (others.Count + 1), first.id));
                }
                WaitForLabel("Another player took the last seat at this table.");
                Assert.DoesNotContain(first.seats, s => s.isEmpty);
                TapText("New table");
                RunUntil(() => Guest.roomId != first.id && Guest.roomId != global::GameServer.GameState.LobbyRoomId, 10f, "another table");
                WaitForScreenLoaded("HoldemScreen");
                Assert.Null(Find("TwoButtonBanner(Clone)"));
            }
            finally
            {
                others.ForEach(o => o.Dispose());
            }
        }

        [Fact]
        public void BackMenuTakesThePlayerBackToTheLobby()
        {
            PlayNow();
            // The menu's New Table seats the player at another table of the same stakes.
            global::GameServer.Room first = Table;
            Tap("TableBackButton");
            Tap("02_NewTableMenuButton");
            RunUntil(() => Guest.roomId != first.id && GuestSeat != null, 10f, "a seat at a new table");
            global::GameServer.Room table = Table;
            Assert.Equal(first.bigBlind, table.bigBlind);
            Assert.Equal(first.maxPlayers, table.maxPlayers);
            WaitFor("MainPlayerChiclet");

            Tap("TableBackButton");
            Tap("00_RTLMenuButton");
            RunUntil(() => Guest.roomId == global::GameServer.GameState.LobbyRoomId, 10f, "the lobby room");
            WaitForScreenLoaded("LobbyScreen");
            Assert.Null(Find("HoldemScreen"));
            // The seat is given up and its chips, less a blind the hand may have taken, come back.
            Assert.DoesNotContain(table.seats, s => s.zid == Guest.zid);
            Assert.InRange(Guest.chips, global::GameServer.GameState.StartingChips - table.bigBlind, global::GameServer.GameState.StartingChips);
        }
    }
}
