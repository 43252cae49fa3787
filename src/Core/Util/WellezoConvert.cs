using System;
using System.Globalization;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Conversions that don't depend on the device's culture, for values sent to servers.
    /// </summary>
    public static class WellezoConvert
    {
        /// <summary>
        /// The value as text in the invariant culture: 0.5f gives "0.5" whatever the device's
        /// decimal separator.
        /// </summary>
        public static string ToStringInvariant(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
