using System;
using System.Globalization;

namespace Wellezo.Casino.Localization
{
    /// <summary>
    /// Day and month names in the current language (Manager.currentLanguage), for the date
    /// formats of TimestampLocalizationSettings.
    /// </summary>
    public static class DateTimeLocalizer
    {
        public static string LocalizeDayName(DateTime dateTime)
        {
            return CurrentFormat().GetDayName(dateTime.DayOfWeek);
        }

        public static string LocalizeDayShortName(DateTime dateTime)
        {
            return CurrentFormat().GetAbbreviatedDayName(dateTime.DayOfWeek);
        }

        public static string LocalizeMonthName(DateTime dateTime)
        {
            return CurrentFormat().GetMonthName(dateTime.Month);
        }

        public static string LocalizeMonthShortName(DateTime dateTime)
        {
            return CurrentFormat().GetAbbreviatedMonthName(dateTime.Month);
        }

        /// <summary>
        /// The date names of the current language's culture; the invariant (English) names when
        /// .NET knows no culture of that name.
        /// </summary>
        private static DateTimeFormatInfo CurrentFormat()
        {
            string language = Singleton<Manager>.instance.currentLanguage;
            try
            {
                return CultureInfo.GetCultureInfo(language).DateTimeFormat;
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture.DateTimeFormat;
            }
        }
    }
}
