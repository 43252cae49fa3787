using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J28: the back menu's stand-up entry gives the seat back, and the return to the lobby
    /// leaves the table room.
    /// </summary>
    public class LeaveTableTests : TablePlayTestBase
    {
        [Fact]
        public void StandUpReturnsTheStackAndReturnToLobbyLeavesTheTable()
        {
            LogInToLobby();
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            StandIn.Player player = StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid);
            int tableRoom = session.roomId;
            long stack = table.UserPlayer.tableStack;
            long bankroll = player.chips;

            GameObject entry = new GameObject("StandUp");
            entry.AddComponent<BoxCollider>();
            StandUpScript standUp = entry.AddComponent<StandUpScript>();
            Assert.True(standUp.isValid());
            Assert.True(UICamera.Click(entry));
            RunRealTimeUntil(() => !table.isUserSeated);
            Assert.False(standUp.isValid());
            Assert.Equal(bankroll + stack, player.chips);
            Assert.DoesNotContain(StandIn.GameState.instance.rooms[tableRoom].seats, s => s.zid == player.zid);

            // J26: sitting again at a chosen seat with a chosen buy-in, which the bankroll caps.
            RunRealTimeUntil(() => userData.totalChips == player.chips);
            Assert.False(feature.BuyIn(2, player.chips + 1));
            Assert.True(feature.BuyIn(2, 5000));
            RunRealTimeUntil(() => table.isUserSeated);
            Assert.Equal(2, table.userSeat);
            Assert.Equal(5000, table.UserPlayer.tableStack);
            Assert.Equal(5000, feature.lastBuyInAmount);
            Assert.Equal(bankroll + stack - 5000, player.chips);

            session.JoinLobby(true);
            RunRealTimeUntil(() => session.roomId == session.lobbyId);
            Assert.Equal(StandIn.GameState.LobbyRoomId, player.roomId);
        }
    }
}
