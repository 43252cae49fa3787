using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J21: the Hold'em card's Edit opens the table selector; stakes above the player's chips
    /// are refused (the selector closes for the buy page and no table is looked for), and the
    /// seats, speed and stakes chosen reach findRoom.
    /// </summary>
    public class TableSelectorTests : LobbyTestBase
    {
        private const string Selector = "HoldemTableSelectorPopup(Clone)";

        [Fact]
        public void ChoicesReachFindRoomAndStakesAboveTheChipsAreRefused()
        {
            TapGuestLogin();
            WaitForText("$50/$100");

            Tap("HoldemCard/Edit");
            WaitForText("Chips: $20,000");
            Drag(Selector + "/Stakes", 0.75f);
            WaitForText("$100K");
            Tap(Selector + "/Play");
            WaitGone(Selector);
            Assert.Equal(StandIn.GameState.LobbyRoomId, guest.roomId);
            Assert.Single(StandIn.GameState.instance.rooms);
            // The refusal leads to the buy page.
            Tap("BuyPagePopup(Clone)/CloseButton");
            WaitGone("BuyPagePopup(Clone)");

            Tap("HoldemCard/Edit");
            WaitForText("Chips: $20,000");
            Drag(Selector + "/Players", 0f);
            WaitForText("5");
            Drag(Selector + "/Speed", 0f);
            WaitForText("Fast");
            Drag(Selector + "/Stakes", 0.5f);
            WaitForText("$500/$1K");
            Tap(Selector + "/Play");

            StandIn.Room room = WaitForTable();
            Assert.Equal(5, room.maxPlayers);
            Assert.Equal("Fast", room.speed);
            Assert.Equal(500L, room.smallBlind);
            Assert.Equal(1000L, room.bigBlind);
        }
    }
}
