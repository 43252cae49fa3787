using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Poker.Features.LocalNotifs;
using Wellezo.Poker.Notifications;
using Xunit;

namespace Tests.Bonus
{
    /// <summary>
    /// J76 and J77: the device token sent for push notifications (EP SET_DEVICE_TOKEN), push
    /// deep links, and the reminders LocalNotifFeature (EP LOCAL_NOTIF) schedules when the app
    /// pauses, through CasinoNotificationManager.
    /// </summary>
    public class NotificationTests : BonusTestBase
    {
        private const string ScheduledKey = "TypedPlayerPrefsStorage_CasinoNotificationManager_LocalNotificationInfoStorage";

        private static bool Scheduled(LocalNotificationType type)
        {
            string stored = PlayerPrefs.GetString(ScheduledKey, string.Empty);
            return System.Text.RegularExpressions.Regex.IsMatch(stored, "\"i\"\\s*:\\s*" + type.GetId() + "\\b");
        }

        /// <summary>
        /// J77: once the templates and the settings are in, pausing the app schedules the free
        /// bonus reminder; opting out of local notifications cancels it.
        /// </summary>
        [Fact]
        public void PauseSchedulesTheReminderAndOptingOutCancelsIt()
        {
            OpenBootstrap();
            LogInGuest();
            // Made as at boot: it registers the reminders when the app pauses.
            Assert.NotNull(Singleton<CasinoNotificationManager>.instance);
            Assert.NotNull(RequestFeature<LocalNotifFeature>());
            NotificationSettings settings = RequestFeature<NotificationSettings>();
            RunFramesUntil(() => settings.GetNotificationSetting(NotificationOptInType.LocalNotification));
            Assert.False(Scheduled(LocalNotificationType.DAILY_BONUS));

            Bootstrap.instance.OnApplicationPause(true);
            RunFramesUntil(() => Scheduled(LocalNotificationType.DAILY_BONUS));

            settings.SetNotificationSetting(NotificationOptInType.LocalNotification, false);
            RunFramesUntil(() => !Scheduled(LocalNotificationType.DAILY_BONUS));
            Bootstrap.instance.OnApplicationPause(false);
        }

        /// <summary>
        /// J76: the device token is sent once to the server and remembered as sent; a push's
        /// deep link payload gives its command and text parameters, and a payload without a
        /// command is refused.
        /// </summary>
        [Fact]
        public void DeviceTokenIsSentAndPushPayloadsAreRead()
        {
            OpenBootstrap();
            LogInGuest();
            CasinoNotificationManager manager = Singleton<CasinoNotificationManager>.instance;
            Assert.False(LocalStorage.instance.GetBool(CasinoNotificationManager.DeviceTokenSentKey, false));
            Assert.True(manager.HandleDeviceTokenReceived("device-token-1"));
            RunFramesUntil(() => LocalStorage.instance.GetBool(CasinoNotificationManager.DeviceTokenSentKey, false));

            string command;
            System.Collections.Generic.Dictionary<string, string> parameters;
            Assert.True(manager.ParseDeepLinkJsonPayload("{\"c\":\"LuckyBonus\",\"p\":{\"src\":\"pn\",\"n\":3}}", out command, out parameters));
            Assert.Equal("LuckyBonus", command);
            Assert.Equal("pn", parameters["src"]);
            Assert.False(parameters.ContainsKey("n"));
            Assert.False(manager.ParseDeepLinkJsonPayload("{\"p\":{}}", out command, out parameters));
        }
    }
}
