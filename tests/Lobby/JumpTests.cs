using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J22: the Jump card's selector plays the stakes chosen through the jumpNow destination
    /// (JumpPokerFeature, which the card loads): a Jump table of those stakes, shown on the table
    /// screen.
    /// </summary>
    public class JumpTests : LobbyTestBase
    {
        private const string Selector = "JumpTableSelectorPopup(Clone)";

        [Fact]
        public void SelectorJoinsAJumpTableOfTheChosenStakes()
        {
            TapGuestLogin();
            WaitForText("$100/$200");
            Tap("JumpCard/Edit");
            WaitForText("Chips: $20,000");
            Drag(Selector + "/Stakes", 0f);
            WaitForText("$2K");
            Tap(Selector + "/Play");

            StandIn.Room room = WaitForTable();
            Assert.Equal("jump", room.tableType);
            Assert.Equal(100L, room.bigBlind);
            WaitForScreen("HoldemScreen");
        }
    }
}
