using System;
using System.Text;

using UnityEngine;

namespace Wellezo.Casino.Unity
{
    public static class ConversionExtensionMethods
    {
        // numeric base of a hexidecimal number
        private const int Hexidecimal = 16;
        private const int HexStringRgbaLength = 8;
        private const int HexStringRgbLength = 6;
        /// <summary>
        /// About 1/255. "FF" gives 255 * 0.00392 = 0.9996, and "80" gives 128 * 0.00392 = 0.50176.
        /// </summary>
        private const float ColorMultiplier = 0.00392f;

        /// <summary>
        /// converts a hex string into a Color instance
        /// </summary>
        /// Example usage: 
        /// Color redColor = "FF0000FF".ToColor(); 
        /// Color maroonColor = "800000".ToColor(); 
        /// Color transparentGrayColor = "676767A0".ToColor();
        /// <param name="value"></param>
        /// <returns>the converted Color, or Color.white is the input string is null or an incorret length</returns>
        public static Color ToColor(this string value)
        {
            // Only 6 or 8 characters are accepted. A leading "#" makes 7 or 9 characters and
            // returns white.
            if (string.IsNullOrEmpty (value) || (value.Length != HexStringRgbaLength && value.Length != HexStringRgbLength))
            {
                Log.instance.Warning("Invalid hex string=\"{0}\", returning Color.white", value);
                return Color.white;
            }

            // Length was checked above, so Substring cannot fail. A non-hex digit makes
            // Convert.ToInt32 throw FormatException, which is caught below.
            try 
            {
                // convert each piece from hex base 16 into base 10 as an integer and then as a float.. 
                // FF == 255 and need to return a Color with color component values between 0 and 1 (which is a multiple of 255)
                float red = Convert.ToInt32(value.Substring(0, 2), Hexidecimal) * ColorMultiplier;
                float blue = Convert.ToInt32(value.Substring(2, 2), Hexidecimal) * ColorMultiplier;
                float green = Convert.ToInt32(value.Substring(4, 2), Hexidecimal) * ColorMultiplier;

                // alpha is optional in the string.. if not present, alpha is 1
                float alpha = 1f;
                if (value.Length == HexStringRgbaLength)
                {
                    alpha = Convert.ToInt32(value.Substring(6, 2), Hexidecimal) * ColorMultiplier;
                }

                // Characters 2-3 are passed as Color's second (green) argument and characters 4-5
                // as its third (blue).
                return new Color(red, blue, green, alpha);
            }
            catch (FormatException e)
            {
                Log.instance.LogException(e, "Invalid hex string=\"{0}\", returning Color.white.", value);
                return Color.white;
            }
        }

        /// <summary>
        /// Always eight uppercase hex digits in r, g, b, a order. For example, (255, 0, 0, 255)
        /// gives "FF0000FF", a form ToColor accepts.
        /// </summary>
        public static string ToHexString(this Color32 color)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(color.r.ToString("X2"));
            builder.Append(color.g.ToString("X2"));
            builder.Append(color.b.ToString("X2"));
            builder.Append(color.a.ToString("X2"));

            return builder.ToString();
        }
    }
}
