/*
 * Extension methods that fill CasinoPushNotification and CasinoLocalNotification objects from JSON
 * dictionaries received from Android, plus enums for notification types, calendar identifiers and
 * calendar units. Each Init method overwrites fields on the object it is given and returns that
 * same object, so calls can be chained.
 */
using Wellezo.Casino.JSON;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Unity.Notifications
{
    public static class CasinoNotificationWrappers
    {
        /// <summary>
        /// Values are single bits, so they can be combined; for example Alert | Sound is 1 | 4 = 5.
        /// </summary>
        [System.Flags]
        public enum CasinoPushNotificationType
        {
            None = 0,
            Alert = 1 << 0,
            Badge = 1 << 1,
            Sound = 1 << 2
        }

        /// <summary>
        /// Members after GregorianCalendar number upward from 1, so BuddhistCalendar is 2 and
        /// ISO8601Calendar is 11.
        /// </summary>
        public enum CasinoNotificationCalendarIdentifier
        {
            None = 0,
            GregorianCalendar = 1,
            BuddhistCalendar,
            ChineseCalendar,
            HebrewCalendar,
            IslamicCalendar,
            IslamicCivilCalendar,
            JapaneseCalendar,
            RepublicOfChinaCalendar,
            PersianCalendar,
            IndianCalendar,
            ISO8601Calendar
        }

        /// <summary>
        /// Members after Era number upward from 1, so Year is 2 and Quarter is 11.
        /// </summary>
        public enum CasinoNotificationCalendarUnit
        {
            None = 0,
            Era = 1,
            Year,
            Month,
            Day,
            Hour,
            Minute,
            Second,
            Week,
            Weekday,
            WeekdayOrdinal,
            Quarter
        }

        public static CasinoPushNotification InitWithAndroidRemoteNotification(this CasinoPushNotification casinoPN, JSONDictionary data)
        {
            // Only the alert body is read from the nested "android" dictionary; id, title, send
            // key and deep link payload are read from the top level.
            var android = data.GetDictionary("android");
            var androidData = new CheckableDictionary(android);

            casinoPN.alertBody = androidData.GetString("alert", string.Empty);
            // A missing id gives -1, the same value as
            // CasinoPushNotification.DefaultPushNotificationId.
            casinoPN.id = data.GetInt("id", -1);
            casinoPN.alertTitle = data.GetString("title", string.Empty);
            casinoPN.sendKey = data.GetString("sendkey", string.Empty);
            casinoPN.deepLinkPayload = data.GetString("deepLinkPayload", string.Empty);
            
            return casinoPN;
        }

        public static CasinoLocalNotification InitWithAndroidLocalNotification(this CasinoLocalNotification casinoLN, JSONDictionary data)
        {
            casinoLN.id = data.GetInt("id", -1);
            casinoLN.alertTitle = data.GetString("title", string.Empty);
            casinoLN.alertBody = data.GetString("alert", string.Empty);
            // fireDate is read as Unix time in milliseconds; a missing key gives 0 before
            // conversion.
            var fireDateTimeStamp = data.GetLong("fireDate", 0);
            casinoLN.fireDate = fireDateTimeStamp.FromUnixTimeInMilliseconds();

            return casinoLN;
        }
    }
}
