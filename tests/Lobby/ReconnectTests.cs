using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J12 and J13: the lobby keeps the Zoom connection alive with its heartbeat (a ping); a
    /// connection the network drops is seen at once; the reconnect banner shows
    /// while a new session logs in, a refused login (logKO) shows in the banner as a failed
    /// attempt that is tried again, and the session that gets in takes the player back to their
    /// seat, where its heartbeat answers each of the table's requests once (the replaced session
    /// sends none); the table's reconnected banner counts its view (J78's disconnect_banner).
    /// </summary>
    public class ReconnectTests : LobbyTestBase
    {
        private const string Banner = "ReconnectBanner(Clone)";

        /// <summary>The ids of the heartbeat requests the guest's client answered.</summary>
        private static List<string> Replies()
        {
            lock (StandIn.GameState.instance.sync)
            {
                return new List<string>(guest.heartbeatReplies);
            }
        }

        [Fact]
        public void DroppedConnectionShowsTheBannerUntilANewSessionIsIn()
        {
            TapGuestLogin();
            // The first heartbeat goes as the Zoom feature arrives, before its connection may be
            // up; the next follows a minute later.
            Assert.True(UnityEngine.EngineHost.RunUntil(() => server.zoomServer.pings > 0, 30f), "the lobby sent no Zoom heartbeat");
            Assert.True(server.sfxServer.DropConnection(guest.zid));
            WaitInRealTime(() => Labels().Contains("Reconnecting..."), 10f, "no reconnect banner");
            WaitInRealTime(() => Find(Banner) == null && guest.roomId == StandIn.GameState.LobbyRoomId, 20f, "the session did not log in again");
        }

        [Fact]
        public void RefusedLoginShowsInTheBannerAndTheNextAttemptRejoinsTheSeat()
        {
            TapGuestLogin();
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            StandIn.Room room = WaitForTable();
            WaitInRealTime(() => room.game.SeatOf(guest.zid) != null, 20f, "the guest was not seated");

            string hash;
            lock (StandIn.GameState.instance.sync)
            {
                hash = guest.sfxHash;
                guest.sfxHash = "revoked";
            }
            Assert.True(server.sfxServer.DropConnection(guest.zid));
            WaitInRealTime(() => Labels().Contains("Trying to reconnect..."), 20f, "the refused login did not reach the banner");
            Assert.Equal("HoldemScreen", Wellezo.Casino.Unity.UI.ScreenManager.instance.GetCurrentScreen());

            lock (StandIn.GameState.instance.sync)
            {
                guest.sfxHash = hash;
            }
            WaitInRealTime(() => Labels().Contains("You're back at your table and still in your seat."), 20f, "no banner told the guest they are back in their seat");
            // Only the seated layout shows: no second (empty) body and no Sit down button beside it.
            Assert.Null(Find("WithButton"));
            Assert.Null(Find("ActionButton"));
            Assert.DoesNotContain("Sit down", Labels());
            Assert.Null(Find(Banner));
            Assert.Equal(room.id, guest.roomId);
            Assert.NotNull(room.game.SeatOf(guest.zid));
            WaitInRealTime(() => StatSent("counter", "flow", "kingdom", "disconnect_banner", "class", "seated", "genus", "view"), 20f, "the banner's view was not counted");

            // The table asks for a heartbeat within 20 s; a second reply would follow within seconds.
            var errors = new List<string>();
            Log.LogHandler onError = (channel, message, stackTrace) => errors.Add(message);
            Singleton<Log>.instance.ErrorLog += onError;
            try
            {
                WaitInRealTime(() => Replies().Any(id => id.EndsWith(":" + room.id)), 30f, "no heartbeat answered at the table");
                System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
                WaitInRealTime(() => clock.Elapsed.TotalSeconds > 3, 5f, "three seconds");
            }
            finally
            {
                Singleton<Log>.instance.ErrorLog -= onError;
            }
            Assert.Equal(Replies().Distinct(), Replies());
            Assert.DoesNotContain(errors, e => e.Contains("heartBeat"));
        }
    }
}
