using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Wellezo.Poker.Smartfox;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J12 and J13: a lost game-server connection is seen by the session, the router starts a new
    /// one at once, which logs in again, and its login's rejoinRoom takes a seated player back to
    /// the table.
    /// </summary>
    public class ReconnectTests : LobbyTestBase
    {
        protected override bool loadsLobbyScreen
        {
            get { return false; }
        }

        /// <summary>
        /// Frames at about the pace of real time, so that the session and router timers keep pace.
        /// </summary>
        private static void RunRealTimeUntil(System.Func<bool> done, float seconds)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "condition not met within " + seconds + "s");
                System.Threading.Thread.Sleep(30);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
            }
        }

        [Fact]
        public void DroppedConnectionReconnectsTheSession()
        {
            LogInToLobby();
            string zid = CasinoApp.instance.user.zid;
            bool reconnectStarted = false;
            Singleton<PokerRouter>.instance.ReconnectStarting += usingBanner => reconnectStarted = true;
            PokerSession lost = session;

            Assert.True(host.sfxServer.DropConnection(zid));
            RunRealTimeUntil(() => session != lost && session.isLoggedIn && session.roomId == session.lobbyId, 20f);

            Assert.True(reconnectStarted);
            Assert.False(lost.isConnected);
            Assert.False(Singleton<PokerRouter>.instance.isReconnectInProgress);
        }

        [Fact]
        public void DroppedConnectionReconnectsToTheSameSeat()
        {
            LogInToLobby();
            RunFramesUntil(() => !ScreenManager.instance.isScreenLoading);
            string zid = CasinoApp.instance.user.zid;
            bool reconnectStarted = false;
            Singleton<PokerRouter>.instance.ReconnectStarting += usingBanner => reconnectStarted = true;
            session.JoinRoom();
            RunFramesUntil(() => session.roomId != session.lobbyId);
            int roomId = session.roomId;
            StandIn.Room room = StandIn.GameState.instance.GetRoom(roomId);
            RunRealTimeUntil(() => room.game.SeatOf(zid) != null, 20f);
            PokerSession lost = session;

            Assert.True(host.sfxServer.DropConnection(zid));
            RunRealTimeUntil(() => session != lost && session.isLoggedIn && session.roomId == roomId, 20f);

            Assert.True(reconnectStarted);
            Assert.False(Singleton<PokerRouter>.instance.isReconnectInProgress);
            Assert.NotNull(room.game.SeatOf(zid));
        }
    }
}
