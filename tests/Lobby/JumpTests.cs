using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Wellezo.Poker.Table;
using Wellezo.Poker.Unity.JumpPoker;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J22: the jumpNow destination (the Jump card's and selector's play) finds a jump table of
    /// the saved or default stakes through the session's FindJump, and the JoinJump destination
    /// then shows the table screen.
    /// </summary>
    public class JumpTests : LobbyTestBase
    {
        [Fact]
        public void JumpNowJoinsAJumpTable()
        {
            LogInToLobby();
            JumpPokerFeature jump = null;
            CasinoApp.instance.features.Request<JumpPokerFeature>(feature => jump = feature);
            RunFramesUntil(() => jump != null);

            Singleton<PokerRouter>.instance.RequestDestination("jumpNow");

            RunFramesUntil(() => session.roomId != session.lobbyId);
            StandIn.Room room = StandIn.GameState.instance.GetRoom(session.roomId);
            Assert.Equal("jump", room.tableType);
            Assert.Equal(100L, room.bigBlind);
            RunFramesUntil(() => ScreenManager.instance.GetLastRequestedScreen() == PokerRouter.TableScreenName);
            PokerTableFeature table = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Assert.Equal(TableConfiguration.GameType.Jump, table.table.config.gameType);

            // An idle player is kicked (JumpPokerIdleCheck): back to the lobby room and screen.
            session.JumpRoomIdleKick();
            RunFramesUntil(() => session.roomId == session.lobbyId);
            RunFramesUntil(() => ScreenManager.instance.GetLastRequestedScreen() == PokerRouter.LobbyScreenName);
        }
    }
}
