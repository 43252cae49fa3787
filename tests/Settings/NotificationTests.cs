using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    /// <summary>
    /// J74, J76, J77: the notification opt-ins of the settings menu reach the server when the menu
    /// closes (the league results toggle's flip counted by its tracker, J78); a start registers
    /// the device for push (the token on the server); leaving the app schedules the free bonus
    /// reminder, the lobby the leagues' reminders of a player in the leagues, and after an
    /// opt-out each is cancelled and not scheduled again.
    /// </summary>
    public class NotificationTests : SettingsTestBase
    {
        /// <summary>The player leaves the app and comes back.</summary>
        private static void LeaveAndReturn()
        {
            EngineHost.SendToAll("OnApplicationPause", true);
            EngineHost.SendToAll("OnApplicationPause", false);
        }

        /// <summary>
        /// The stats of the league results toggle (J78) that ztrack.php received, by genus.
        /// </summary>
        private int LeaguesToggleStats(string genus)
        {
            return StatsSent("counter", "leaguesv2", "kingdom", "settings", "phylum", "leagues_pn", "class", "toggle", "genus", genus);
        }

        [Fact]
        public void OptingOutIsSentWhenTheMenuCloses()
        {
            OpenSettings();
            Tap("DailyBonusToggle");
            Tap("LeaguesV2Toggle");
            Tap("CloseButton");

            WaitForServer(() => Account().notificationOptIns.TryGetValue("6", out int on) && on == 0, "the opt-out was not stored");
            Assert.True(EngineHost.RunUntil(() => LeaguesToggleStats("opt_out") == 1, 20f), "the league results toggle's opt-out was not counted");
            Assert.Equal(0, LeaguesToggleStats("opt_in"));
        }

        [Fact]
        public void AStartRegistersTheDeviceForPush()
        {
            TapGuestLogin();

            WaitForServer(() => Account().deviceToken != null, "no device token was sent");
            Assert.Equal("GCM:" + global::GameServer.Web.AjaxService.PushSenderId + ":" + SystemInfo.deviceUniqueIdentifier, Account().deviceToken);
        }

        [Fact]
        public void TheReminderIsScheduledUntilThePlayerOptsOut()
        {
            lock (global::GameServer.GameState.instance.sync)
            {
                global::GameServer.Player guest = global::GameServer.GameState.instance.CreatePlayer(global::GameServer.Player.SnidGuest, null);
                guest.ipid = Wellezo.Casino.Utility.DeviceInformation.DeviceInfo.currentDevice.uniqueDeviceId;
                guest.level = global::GameServer.Web.AjaxService.LeaguesMinimumLevel;
            }
            TapGuestLogin();
            Assert.True(EngineHost.RunUntil(() => AndroidNotificationsPlugin.Scheduled.Exists(r => r.message == "Your league rivals are earning points. Come back and catch up!"), 10f), "no leagues reminder was scheduled");
            Assert.Equal("Poker Leagues", AndroidNotificationsPlugin.Scheduled.Find(r => r.message.StartsWith("Your league rivals")).title);
            Assert.Contains(AndroidNotificationsPlugin.Scheduled, r => r.message == "The league week is half over. Play a few hands to climb the board!");
            Assert.Contains(AndroidNotificationsPlugin.Scheduled, r => r.message == "The league season is over. Come and see how you finished!");
            Assert.True(EngineHost.RunUntil(() =>
            {
                LeaveAndReturn();
                return AndroidNotificationsPlugin.Scheduled.Exists(r => r.title == "Play now");
            }, 10f), "no reminder was scheduled");
            AndroidNotificationsPlugin.Reminder reminder = AndroidNotificationsPlugin.Scheduled.Find(r => r.title == "Play now");
            Assert.Equal("Your free bonus is ready. Come back and collect it!", reminder.message);

            ShowSettings();
            Tap("DailyBonusToggle");
            Assert.DoesNotContain(AndroidNotificationsPlugin.Scheduled, r => r.title == "Play now");
            Tap("LeaguesToggle");
            Assert.DoesNotContain(AndroidNotificationsPlugin.Scheduled, r => r.title == "Poker Leagues");
            LeaveAndReturn();
            EngineHost.RunFrame(1f / 30f);
            Assert.DoesNotContain(AndroidNotificationsPlugin.Scheduled, r => r.title == "Play now" || r.title == "Poker Leagues");
        }
    }
}
