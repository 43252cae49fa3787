using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Poker.Features.ProgressiveLuckyBonus;
using Wellezo.Poker.Notifications;
using Xunit;

namespace Tests.Bonus
{
    /// <summary>
    /// J70: the daily streak of the lucky bonus through ProgressiveLuckyBonusFeature (AJAX
    /// ProgressiveLuckyBonus_Get), with its reminder kept by CasinoNotificationManager as the
    /// player's notification settings allow.
    /// </summary>
    public class ProgressiveLuckyBonusTests : BonusTestBase
    {
        private const string ScheduledKey = "TypedPlayerPrefsStorage_CasinoNotificationManager_LocalNotificationInfoStorage";

        private static bool ReminderScheduled()
        {
            string stored = PlayerPrefs.GetString(ScheduledKey, string.Empty);
            return System.Text.RegularExpressions.Regex.IsMatch(stored, "\"i\"\\s*:\\s*" + LocalNotificationType.PROGRESSIVE_LUCKY_BONUS.GetId() + "\\b");
        }

        /// <summary>
        /// The first visit of the day starts the streak on day 1 with its share of the bonus,
        /// schedules the reminder, and opting out of local notifications cancels it; a refresh
        /// after the popup was seen reports to the popup's listener.
        /// </summary>
        [Fact]
        public void StreakLoadsWithItsReminderAndOptingOutCancelsIt()
        {
            OpenBootstrap();
            LogInGuest();
            ProgressiveLuckyBonusFeature feature = RequestFeature<ProgressiveLuckyBonusFeature>();
            Assert.NotNull(feature);
            Assert.Equal(1, feature.currentStreakLevel);
            Assert.Equal(0, feature.previousStreakLevel);
            Assert.Equal(7, feature.dailyStreakValues.Count);
            Assert.Equal(10f, feature.rawCurrentStreakValue, 3);
            Assert.False(feature.hasValidVipBonus);
            Assert.True(feature.nextRolloverTimestamp > System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());

            NotificationSettings settings = RequestFeature<NotificationSettings>();
            Assert.NotNull(settings);
            RunFramesUntil(ReminderScheduled);
            settings.SetNotificationSetting(NotificationOptInType.LocalNotification, false);
            RunFramesUntil(() => !ReminderScheduled());

            feature.UpdatePreviousStreakAfterPlayerHasSeenPopup();
            Assert.Equal(1, feature.previousStreakLevel);
            bool refreshed = false;
            feature.DataNowReadyForPopupDelegate += success => refreshed = success;
            feature.UpdateProgressionFromServer();
            RunFramesUntil(() => refreshed);
            Assert.Equal(1, feature.currentStreakLevel);
        }
    }
}
