/*
 * Turns a positive int into Roman numerals by greedy subtraction over a table ordered from largest
 * to smallest, which includes the six two-letter subtractive forms.
 */
using System.Text;

namespace Wellezo.Casino.Unity
{
    public static class RomanNumeralExtensionMethods
    {
        /// <summary>
        /// Values and Numerals are parallel arrays. They must keep the same length and descending
        /// order, because the greedy loop depends on it.
        /// </summary>
        private static readonly int[] Values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] Numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// 4 gives "IV", 14 "XIV". Roman numerals have no zero or negatives, so those keep their
        /// decimal text.
        /// </summary>
        public static string ConvertToRomanNumeral(this int number)
        {
            if (number <= 0)
            {
                return number.ToString();
            }

            StringBuilder builder = new StringBuilder();
            int remaining = number;
            // Example 1994: M leaves 994, CM leaves 94, XC leaves 4 and IV leaves 0, giving
            // MCMXCIV. Numbers of 4000 and above just repeat M.
            for (int i = 0; i < Values.Length; i++)
            {
                while (remaining >= Values[i])
                {
                    builder.Append(Numerals[i]);
                    remaining -= Values[i];
                }
            }
            return builder.ToString();
        }
    }
}
