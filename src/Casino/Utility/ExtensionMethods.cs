using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Extension methods on plain types used across the game: localization, Unix time, number
    /// formatting and conversions.
    /// </summary>
    public static class ExtensionMethods
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region Localization

        /// <summary>
        /// The key's text in the current language, formatted with the arguments; the key itself
        /// when the language has no text for it.
        /// </summary>
        public static string ZLocalize(this string key, params object[] args)
        {
            return Singleton<Localization.Manager>.instance.Localize(key, args);
        }

        /// <summary>
        /// Replaces every occurrence of each dictionary key in the text with its value, in the
        /// dictionary's order.
        /// </summary>
        public static string TokenizeUsingDictionary(this string text, Dictionary<string, string> tokens)
        {
            if (string.IsNullOrEmpty(text) || tokens == null)
            {
                return text;
            }
            foreach (KeyValuePair<string, string> token in tokens)
            {
                if (!string.IsNullOrEmpty(token.Key))
                {
                    text = text.Replace(token.Key, token.Value ?? string.Empty);
                }
            }
            return text;
        }

        #endregion

        #region Unix time

        /// <summary>
        /// The UTC time the given seconds after the Unix epoch.
        /// </summary>
        public static DateTime FromUnixTimeInSeconds(this double seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        public static DateTime FromUnixTimeInMilliseconds(this long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Whole seconds since the Unix epoch; a local (or unspecified) time is taken as local
        /// and converted to UTC first.
        /// </summary>
        public static long ToUnixTimeInSeconds(this DateTime time)
        {
            return (long)Math.Floor((ToUtc(time) - UnixEpoch).TotalSeconds);
        }

        public static long ToUnixTimeInMilliseconds(this DateTime time)
        {
            return (long)Math.Floor((ToUtc(time) - UnixEpoch).TotalMilliseconds);
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }

        #endregion

        #region Numbers and conversions

        public static int IntValue(this bool value)
        {
            return value ? 1 : 0;
        }

        public static bool BoolValue(this int value)
        {
            return value != 0;
        }

        /// <summary>
        /// The value as a uint; a negative value gives 0.
        /// </summary>
        public static uint UIntValue(this int value)
        {
            return value < 0 ? 0u : (uint)value;
        }

        public static string FormatLong(this long number)
        {
            return StringFormatUtility.FormatLong(number);
        }

        public static string FormatLongForDollarCurrency(this long currencyValue, bool useDollarAsCurrencySymbol = true)
        {
            return StringFormatUtility.FormatLongForDollarCurrency(currencyValue, useDollarAsCurrencySymbol);
        }

        public static string FormatLongForShortCurrency(this long currencyValue, bool includeDollarSign = true, int maxAllowedDecimals = 1, int allowedWholeDigits = 0, int minAbbreviationWhole = 0)
        {
            return StringFormatUtility.FormatLongForShortCurrency(currencyValue, includeDollarSign, maxAllowedDecimals, allowedWholeDigits, minAbbreviationWhole);
        }

        /// <summary>
        /// The value as a T: itself when it is one, an enum member by name or number, otherwise a
        /// culture-invariant conversion (a long lever read as int, "true" as bool, "5" as int).
        /// Anything that can't be converted gives defaultValue.
        /// </summary>
        public static T ConvertToType<T>(this object value, T defaultValue)
        {
            if (value is T)
            {
                return (T)value;
            }
            if (value == null)
            {
                return defaultValue;
            }

            Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (targetType.IsEnum)
                {
                    string text = value as string;
                    object member = text != null ? Enum.Parse(targetType, text, true) : Enum.ToObject(targetType, value);
                    return (T)member;
                }
                return (T)Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                if (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
                {
                    return defaultValue;
                }
                throw;
            }
        }

        /// <summary>
        /// The enum member named by the text (case ignored); throws ArgumentException for a name
        /// T doesn't have.
        /// </summary>
        public static T ToEnum<T>(this string text) where T : struct
        {
            return (T)Enum.Parse(typeof(T), text, true);
        }

        /// <summary>
        /// Lower-case hex MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string Md5Hash(this string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
                return builder.ToString();
            }
        }

        #endregion
    }
}
