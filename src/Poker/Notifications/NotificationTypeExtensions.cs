/*
 * Derives notification metadata from a LocalNotificationType in three ways: a category string from
 * a fixed lookup table, a family string from the lowercased enum name, and a numeric id from the
 * enum's underlying value.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Poker.Notifications
{
    public static class NotificationTypeExtensions
    {
        /// <summary>
        /// GetCategory returns these member names verbatim through ToString, so renaming a member
        /// changes the category string callers receive.
        /// </summary>
        private enum NotificationCategoryType
        {
            collect_reward,
            event_feature,
            reminder_feature,
            timer_expiring,
            timer_itemready
        };

        /// <summary>
        /// Seven types are mapped here; any other LocalNotificationType has no category.
        /// </summary>
        private static readonly Dictionary<LocalNotificationType, NotificationCategoryType> LocalNotificationInfo = new Dictionary<LocalNotificationType, NotificationCategoryType>
        {
            { LocalNotificationType.DAILY_BONUS, NotificationCategoryType.timer_itemready },
            { LocalNotificationType.LUCKY_BONUS, NotificationCategoryType.timer_itemready },
            { LocalNotificationType.LEAGUES_COME_BACK, NotificationCategoryType.reminder_feature },
            { LocalNotificationType.LEAGUES_END_OF_INTERVAL, NotificationCategoryType.timer_expiring },
            { LocalNotificationType.LEAGUES_END_OF_SEASON, NotificationCategoryType.collect_reward },
            { LocalNotificationType.LEAGUES_MID_WEEK, NotificationCategoryType.event_feature },
            { LocalNotificationType.PROGRESSIVE_LUCKY_BONUS, NotificationCategoryType.timer_expiring }
        };

        public static string GetCategory(this LocalNotificationType type)
        {
            NotificationCategoryType result;
            if (LocalNotificationInfo.TryGetValue(type, out result))
            {
                return result.ToString();
            }
            // Unmapped types yield null rather than a default category, so callers must handle a
            // missing category.
            return null;
        }

        public static string GetFamily(this LocalNotificationType type)
        {
            // For example, DAILY_BONUS gives "daily_bonus".
            return type.ToString().ToLower();
        }

        public static int GetId(this LocalNotificationType type)
        {
            return Convert.ToInt32(type);
        }
    }
}
