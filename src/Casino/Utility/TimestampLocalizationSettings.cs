using System;

using Wellezo.Casino.Localization;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Settings for DateTimeLocalizer.LocalizeTimestamp method.
    /// </summary>
    [Serializable]
    public class TimestampLocalizationSettings
    {
        public string dateLocKey;
        public string timeLocKey;
        public string amLocKey;
        public string pmLocKey;
        public string defaultFormatLocKey;
        
        /// <summary>
        /// Contains all available localization keys in symplifies difference.
        /// </summary>
        public DayDifferenceFormat[] formats;
        
        /// <summary>
        /// Localize unix timestamp using settings configured in this class.
        /// </summary>
        public string LocalizeTimestamp(long timestamp)
        {
            // The timestamp is in milliseconds since the Unix epoch and is compared in local time.
            var dateTime = timestamp.FromUnixTimeInMilliseconds().ToLocalTime();
            // This counts calendar days, not 24-hour spans. 23:50 yesterday and 00:10 today differ
            // by -1, which matches a "Yesterday" entry with daysDifference -1.
            var formatLocalizationKey = GetFormatLocalizationKey((dateTime.Date - DateTime.Now.Date).Days);

            // A null or empty key from formats or the default gives an empty string. The key gets
            // the date as {0} and the time as {1}.
            return string.IsNullOrEmpty(formatLocalizationKey) ? string.Empty :
                formatLocalizationKey.ZLocalize(
                    LocalizeDate(dateTime),
                    LocalizeTime(dateTime));
        }

        /// <summary>
        /// Localize only date part of the passed dateTime.
        /// 
        /// Keys available in date localization key:
        /// 0 - year
        /// 1 - month as number
        /// 2 - month name
        /// 3 - month short name
        /// 4 - date as number
        /// 5 - day name
        /// 6 - day short name
        /// </summary>
        private string LocalizeDate(DateTime dateTime)
        {
            return string.IsNullOrEmpty(dateLocKey) ? string.Empty :
                dateLocKey.ZLocalize(
                    dateTime.Year,
                    dateTime.Month,
                    DateTimeLocalizer.LocalizeMonthName(dateTime),
                    DateTimeLocalizer.LocalizeMonthShortName(dateTime),
                    dateTime.Day,
                    DateTimeLocalizer.LocalizeDayName(dateTime),
                    DateTimeLocalizer.LocalizeDayShortName(dateTime));
        }
        
        /// <summary>
        /// Localize only time part of the passed dateTime.
        /// 
        /// Keys available in time localization key:
        /// 0 - hours as 12h format
        /// 1 - hours as 24h format
        /// 2 - minutes
        /// 3 - am/pm localized
        /// </summary>
        private string LocalizeTime(DateTime dateTime)
        {
            if (string.IsNullOrEmpty(timeLocKey))
            {
                return string.Empty;
            }

            // On the 12-hour clock hour 0 shows as 12 and hour 13 as 1, while {1} keeps the
            // 24-hour value.
            var hours = dateTime.Hour % 12;
            hours = hours == 0 ? 12 : hours;

            // Hours 0 to 11 take the am key.
            var timeSuffix = (dateTime.Hour < 12 ? amLocKey : pmLocKey).ZLocalize();

            return timeLocKey.ZLocalize(hours, dateTime.Hour, dateTime.Minute, timeSuffix);
        }

        /// <summary>
        /// Search in date/time formats stored in the setting and returns corresponding one, 
        /// or default format id if such isn't found.
        /// </summary>
        /// <param name="daysDifference">
        /// Diffrence between the passed date and the today.
        /// Positive value means that the date is in the future.
        /// </param>
        private string GetFormatLocalizationKey(int daysDifference)
        {
            // formats must not be null. If entries share a daysDifference, the first one wins.
            for (int i = 0, count = formats.Length; i < count; ++i)
            {
                if (formats[i].daysDifference == daysDifference)
                {
                    return formats[i].localizationKey;
                }
            }
            
            return defaultFormatLocKey;
        }
    }
    
    /// <summary>
    /// Simple data structure in order to be able provide controlled localization for set of days difference (0, -1) sample: "Today", "Yesterday" etc.
    /// </summary>
    [Serializable]
    public class DayDifferenceFormat
    {
        public int daysDifference;
        public string localizationKey;
    }
}
