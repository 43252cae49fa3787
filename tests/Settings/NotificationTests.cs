using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    /// <summary>
    /// J74, J76, J77: the notification opt-ins of the settings menu reach the server when the menu
    /// closes; a start registers the device for push (the token on the server); leaving the app
    /// schedules the free bonus reminder, and after an opt-out it is cancelled and not scheduled
    /// again.
    /// </summary>
    public class NotificationTests : SettingsTestBase
    {
        /// <summary>The player leaves the app and comes back.</summary>
        private static void LeaveAndReturn()
        {
            EngineHost.SendToAll("OnApplicationPause", true);
            EngineHost.SendToAll("OnApplicationPause", false);
        }

        [Fact]
        public void OptingOutIsSentWhenTheMenuCloses()
        {
            OpenSettings();
            Tap("DailyBonusToggle");
            Tap("CloseButton");

            WaitForServer(() => Account().notificationOptIns.TryGetValue("6", out int on) && on == 0, "the opt-out was not stored");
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
            TapGuestLogin();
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
            LeaveAndReturn();
            EngineHost.RunFrame(1f / 30f);
            Assert.DoesNotContain(AndroidNotificationsPlugin.Scheduled, r => r.title == "Play now");
        }
    }
}
