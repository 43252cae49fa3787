using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J22: the Jump card's selector plays the stakes chosen through the jumpNow destination
    /// (JumpPokerFeature, which the card loads): a Jump table of those stakes, shown on the table
    /// screen, where the server seats the player and each hand's end jumps to the next table.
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
            WaitForText("Jumping to a new table");

            // The server seats the player; after a fold the hand's end jumps to another table,
            // where the next hand deals the player in.
            WaitForText("or raise");
            Tap("FoldButton");
            StandIn.Player me = guest;
            StandIn.Room next = null;
            Assert.True(EngineHost.RunUntil(() => me.roomId != room.id && (next = StandIn.GameState.instance.GetRoom(me.roomId)) != null
                && !next.isLobby && next.game.isHandInProgress && next.game.SeatOf(me.zid) != null, 20f), "no hand at a next Jump table");
            Assert.Equal("jump", next.tableType);
            WaitFor("MainPlayerChiclet");
        }
    }
}
