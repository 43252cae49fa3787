using System.Reflection;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Performance.Unity;
using Wellezo.Metrics.UserAcquisition;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Infra
{
    /// <summary>
    /// J78-J82 from the start the player makes, by taps: what the tracking parts of the start
    /// scene send once a guest has logged in and tapped the lobby.
    /// </summary>
    public class TrackingTests : InfraTestBase
    {
        private void WaitForStat(params string[] levels)
        {
            Assert.True(EngineHost.RunUntil(() => StatSent(levels), 20f), "no stat " + string.Join(" ", levels) + " was sent");
        }

        /// <summary>
        /// J78: the start's, the login's, the SmartFox session's and a tapped button's counters
        /// reach ZTrack, and the trackers of the buy page, the chip gifts and the table's chat
        /// count their views.
        /// </summary>
        [Fact]
        public void TheStartTheLoginAndATapSendTheirCounters()
        {
            TapGuestLogin();
            WaitForStat("counter", "sfx_session", "kingdom", "success", "phylum", "cold_start");
            Tap("GetChipsButton");
            Tap("CustomizedSalePopup(Clone)/BuyPageButton");
            WaitForStat("counter", "purchases", "kingdom", "store", "phylum", "lobby", "class", "chips", "genus", "view");
            Tap("BuyPagePopup(Clone)/CloseButton");
            Tap("CustomizedSalePopup(Clone)/CancelButton");
            Tap("SendChipGiftsButton");
            Tap("SendChipGiftsPopup(Clone)/CloseButton");
            WaitForStat("counter", "social", "kingdom", "gift_chips", "phylum", "mfs", "genus", "cancel");
            Tap("SettingsButton");

            WaitForStat("counter", "player", "kingdom", "settings", "phylum", "lobby", "genus", "click");
            Assert.True(StatSent("counter", "app_entry"));
            Assert.True(StatSent("counter", "flow", "kingdom", "login_page", "family", "guest", "genus", "click"));
            Assert.True(StatSent("counter", "player", "kingdom", "session", "phylum", "start"));
            Assert.True(StatSent("counter", "purchases", "kingdom", "store", "class", "chips", "genus", "close"));

            Tap("HoldemCard/Play");
            WaitForScreen("HoldemScreen");
            Tap("ChatWindowButton");
            Tap("MacrosTab");
            WaitForStat("counter", "social", "kingdom", "chat", "phylum", "holdem", "family", "chat_macro", "genus", "text_click");
            Assert.True(StatSent("counter", "social", "kingdom", "chat", "family", "player", "genus", "chat_view"));
        }

        /// <summary>
        /// J79: the log reporter that the start's crash reporter sets going ships the game's log
        /// lines, from the start and after the login, to Log_PublishLogs (beyond the few it holds
        /// in memory, through its disk cache).
        /// </summary>
        [Fact]
        public void TheGamesLogLinesAreShipped()
        {
            TapGuestLogin();

            Assert.True(EngineHost.RunUntil(() => PublishedLogs().Contains("Command=GUEST_LOGIN, Request succeeded"), 20f),
                "the login's log lines were not published");
            Assert.Contains("OnPreAuthConfigLoadedContinue called", PublishedLogs());
        }

        /// <summary>
        /// J80: the load times of the screens and of the login reach ZTrack, and the start
        /// scene's frame-rate monitor cuts the particles while the device draws 10 frames a
        /// second and lets them all run again at 30.
        /// </summary>
        [Fact]
        public void ScreenAndLoginLoadTimesAreSent()
        {
            TapGuestLogin();

            WaitForStat("counter", "performance", "kingdom", "screen_loading", "family", "LobbyScreen");
            Assert.True(StatSent("counter", "performance", "kingdom", "screen_loading", "family", "LoginScreen"));
            Assert.True(StatSent("counter", "performance", "kingdom", "login_loading"));

            Assert.True(EngineHost.RunUntil(() => ParticleTracker.currentThreshold == ParticleTracker.Threshold.Always, 20f, 0.1f), "slow frames left the particles on");
            Assert.True(EngineHost.RunUntil(() => ParticleTracker.currentThreshold == ParticleTracker.Threshold.High, 20f), "the particles stayed cut at 30 frames a second");
        }

        /// <summary>
        /// J81: the start scene's tracker starts attribution with the anonymous id and the game id
        /// that the server's answers gave, and hears when a signed-in player finishes the
        /// introductions. Its request for the FTUE feature at the start, before anyone is signed
        /// in, is answered as failed (the feature's switch comes with the player's levers); it
        /// stays subscribed and gets the feature once the lobby loads it.
        /// </summary>
        [Fact]
        public void AttributionStartsWithTheServersIds()
        {
            TapGuestLoginToWelcome();

            Assert.True(StartedTracker().IsStarted);
            Assert.StartsWith("start user=" + UserData.anonymousId.rawValue + " game=" + StandIn.Web.AjaxService.GameId, StartedTracker().Events[0]);

            // The new player's order: the guest claims the welcome grant, plays a hand (the
            // Hold'em card's introduction, the last, which the server marks) and goes back to the
            // lobby: the tracker is told.
            StandIn.Player guest = StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
            WaitForText("Claim $10,000");
            Tap("LobbyFtuePopup(Clone)/Content/ClaimButton");
            Assert.True(EngineHost.RunUntil(() => guest.ftueSeen.ContainsKey("appEntryGrantPopup"), 20f), "the welcome grant was not marked seen");
            CloseWelcome();
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            WaitInRealTime(() => Find("FoldButton") != null, 30f, "the table did not get there");
            Tap("FoldButton");
            WaitInRealTime(() => guest.ftueSeen.ContainsKey("holdemCard"), 30f, "the table did not get there");
            Assert.DoesNotContain("event " + Tracker.FTUECompletedEvent, StartedTracker().Events);
            WaitFor("SideQuickChatModal(Clone)/Macros");
            Tap("TableBackButton");
            Tap("00_RTLMenuButton");
            WaitForScreen("LobbyScreen");
            Assert.True(EngineHost.RunUntil(() => StartedTracker().Events.Contains("event " + Tracker.FTUECompletedEvent), 20f),
                "the finished introductions did not reach the tracker");
        }

        private static AdjustTracker StartedTracker()
        {
            return (AdjustTracker)typeof(Tracker).GetField("tracker", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// J82: once the guest's login completes, the device signals and their emulator score
        /// reach ZTrack.
        /// </summary>
        [Fact]
        public void LoginSendsTheDeviceSignals()
        {
            TapGuestLogin();

            WaitForStat("counter", "DeviceSignals", "kingdom", "score", "phylum", "0");
            Assert.True(StatSent("counter", "DeviceSignals", "kingdom", "MODEL"));
        }
    }
}
