using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Globalization;
using Wellezo.Casino.Localization;

namespace Wellezo.Casino.Utility
{
	/// <summary>
	/// Utility for formatting numerous objects. There are helper functions here for formatting strings and numbers.
	/// </summary>
	public static class StringFormatUtility
	{
		private const string LocKeyCulture = "currency.culture";
		private const string LocKeyCultureDecimalSeparator = "currency.decimalSeparator";
		private const string LocKeyCultureGroupSeparator = "currency.groupSeparator";
		private const string DefaultTimerFormatString = "{0:00}:{1:00}:{2:00}";

		private static CultureInfo _cultureInfo = null;
		private static CultureInfo cultureInfo
		{
			get
			{
				// Built on first use and reused for the rest of the session, so a language change
				// afterwards does not reach these formats.
				if (_cultureInfo == null)
				{
					Localization.Manager localizationManager = Singleton<Localization.Manager>.instance;
					string locKey = localizationManager.Localize(LocKeyCulture);
					// A result that still contains the key counts as untranslated and triggers the
					// en-US fallback.
					if (locKey != null && !locKey.Contains(LocKeyCulture))
					{
						_cultureInfo = new CultureInfo(locKey);
						// The localized separators replace the culture's own, so the N formats
						// below group and split digits the way the localization says.
						_cultureInfo.NumberFormat.NumberDecimalSeparator = localizationManager.Localize(LocKeyCultureDecimalSeparator);
						_cultureInfo.NumberFormat.NumberGroupSeparator = localizationManager.Localize(LocKeyCultureGroupSeparator);
					}
					else //fail safe value
					{
						Singleton<Log>.instance.Error("StringFormatUtility: LocalizationManager can't get CultureInfo, defaulting to en-US");
						_cultureInfo = new CultureInfo("en-US");
						_cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
						_cultureInfo.NumberFormat.NumberGroupSeparator = ",";
					}
				}

				return _cultureInfo;
			}
		}

		/// <summary>
		/// The short currency formatter format by index
		/// 0 = N0
		/// 1 = N1
		/// 2 = N2
		/// 3 = N3
		/// </summary>
		private static string[] numberFormat = new string[] { "N0", "N1", "N2", "N3" };

		private static string _shortDollarSignFormat = null;
		private static string shortDollarSignFormat
		{
			get
			{
				// Cached after the first lookup; a null result is looked up again on the next
				// call. The format gets the number as {0} and the suffix as {1}.
				if (_shortDollarSignFormat == null)
				{
					_shortDollarSignFormat = Singleton<Localization.Manager>.instance.Localize("currency.shortDollarSignFormat");
				}

				return _shortDollarSignFormat;
			}
		}

		private static string _dollarSignFormat = null;
		private static string dollarSignFormat
		{
			get
			{
				// Cached like shortDollarSignFormat. Its {0} gets either a raw double or an
				// already grouped string.
				if (_dollarSignFormat == null)
				{
					_dollarSignFormat = Singleton<Localization.Manager>.instance.Localize("currency.dollarSignFormat");
				}

				return _dollarSignFormat;
			}
		}

		/// <summary>
		/// Each base matches postfixes by index: 1 has no suffix, then thousand, million and
		/// billion.
		/// </summary>
		private static long[] postfixesBase = new long[] { 1L, 1000L, 1000000L, 1000000000L };
		private static List<string> postfixesArray = null;

		/// <summary>
		/// Returns the list of localized postfixes for money formatting - thousand, million, billion, with an empty
		/// entry at the first index for anything under 1000
		/// </summary>
		private static List<string> postfixes
		{
			get
			{
				if ((postfixesArray == null))
				{
					postfixesArray = new List<string>();
					// The empty first entry gives index 0 (values under 1000) no suffix and keeps
					// the indices in line with postfixesBase.
					postfixesArray.Add(string.Empty);
					Localization.Manager locManager = Singleton<Localization.Manager>.instance;
					string[] keys  = new string[] { "currency.thousand", "currency.million", "currency.billion" };
					for (int i = 0, count = keys.Length; i < count; i++)
					{
						postfixesArray.Add( locManager.Localize(keys[i]) );
					}
				}
				return postfixesArray;
			}
		}

		/// <summary>
		/// This formats a number of seconds into a timer formatted as "00:00:00" using the DefaultTimerFormatString
		/// </summary>
		public static string FormatSecondsToCountDownTimer(long second)
		{
			return FormatSecondsToCountDownTimer(second, DefaultTimerFormatString);
		}

		/// <summary>
		/// This method formats a number of seconds using a specified format string. The format string receives
		/// hours as {0}, minutes as {1} and seconds as {2}.
		/// </summary>
		public static string FormatSecondsToCountDownTimer(long seconds, string formatString)
		{
			// 3725 gives 1, 2 and 5, so "01:02:05" by default. Hours do not wrap at 24 (90000
			// gives 25), and negative input gives negative fields.
			return string.Format(formatString, seconds / 3600, seconds / 60 % 60, seconds % 60);
		}

		/// <summary>
		/// Returns the passed in float formatted to show as a percentage with 2 decimals, example: 0.5 => "50.00%".
		/// The localized culture will be factored in for the percentage symbol and separators.
		/// </summary>
		public static string FormatFloatForPercentage(float number)
		{
			// The % custom specifier multiplies by 100, so 0.1234 prints as 12.34 with the
			// culture's percent symbol.
			return string.Format(cultureInfo, "{0:0.00%}", number);
		}

		/// <summary>
		/// Returns the passed in float to formatted to show as a percentage, with 0 decimal places, and rounded to the nearest whole integer 
		/// (if needed). <see cref="FormatFloatForPercentage"/>
		/// </summary>
		/// <returns>The float for whole percentage.</returns>
		/// <param name="number">Number.</param>
		public static string FormatFloatForWholePercentage(float number)
		{
			return string.Format(cultureInfo, "{0:0%}", number);
		}
		/// <summary>
		/// Returns a formatted unsigned integer with 0 decimal places, with thousands separator.
		/// Example: 1234 turns into "1,234".
		/// </summary>
		/// <returns>The formatted integer.</returns>
		/// <param name="number">Number.</param>
		public static string FormatUint(uint number)
		{
			return string.Format(cultureInfo, "{0:N0}", number);
		}

		/// <summary>
		/// Returns a formatted unsigned long with 0 decimal places, and with the proper thouand separators.
		/// While we dont usually use decimal separators there are being no decimals in this format, this format will inherit the culture setting.
		/// </summary>
		/// <returns>The formatted long.</returns>
		/// <param name="number">Number.</param>
		public static string FormatUlong(ulong number)
		{
			return string.Format(cultureInfo, "{0:N0}", number);
		}

		/// <summary>
		/// Returns a formatted long with 0 decimal places, and with the proper 
		/// thousand separators. The passed in number 1234 will be formatted as "1,234".
		/// </summary>
		/// <returns>The formatted long.</returns>
		/// <param name="number">Number.</param>
		public static string FormatLong(long number)
		{
			return string.Format(cultureInfo, "{0:N0}", number);
		}

		/// <summary>
		/// Returns a dollar formatted number using the localized dollar sign format, or the 
		/// culture's currency format when useDollarAsCurrencySymbol is false.
		/// </summary>
		/// <returns>The formatted price.</returns>
		/// <param name="currencyValue">Price.</param>
		public static string FormatDoubleForDollarCurrency(double currencyValue, bool useDollarAsCurrencySymbol = true)
		{
			if (useDollarAsCurrencySymbol)
			{
				// The raw double is passed, so the placeholder in the localized format decides
				// digits and grouping.
				return string.Format(dollarSignFormat, currencyValue);
			}
			else
			{
			return string.Format(cultureInfo, "{0:C}", currencyValue);
		}
		}

		/// <summary>
		/// Returns a dollar formatted number with 0 decimal places, and with the proper 
		/// thouand separators with a "$" to represent the dollar sign. Since its unsigned,
		/// it will never print a negative number. 
		/// The passed in number 1234 will be formatted as "$1,234".
		/// </summary>
		/// <returns>The formatted price.</returns>
		/// <param name="currencyValue">Price.</param>
		public static string FormatUlongForDollarCurrency(ulong currencyValue, bool useDollarAsCurrencySymbol = true)
		{
			if (useDollarAsCurrencySymbol)
			{
				// The number is grouped with the localized separators first; the dollar format
				// only wraps the resulting string.
				var unformatted = FormatUlong(currencyValue);
				return string.Format(dollarSignFormat, unformatted);
			}
			else
			{
			// C0 uses the culture's own currency symbol, not the dollar format.
			return string.Format(cultureInfo, "{0:C0}", currencyValue);
		}
		}

		/// <summary>
		/// Returns a dollar formatted number with 0 decimal places, and with the proper 
		/// thouand separators with a "$" to represent the dollar sign. 
		/// The passed in number 1234 will be formatted as "$1,234".
		/// </summary>
		/// <returns>The formatted price.</returns>
		/// <param name="currencyValue">Price.</param>
		public static string FormatLongForDollarCurrency(long currencyValue, bool useDollarAsCurrencySymbol = true)
		{
			if (useDollarAsCurrencySymbol)
			{
				var unformatted = FormatLong(currencyValue);
				return string.Format(dollarSignFormat, unformatted);
			}
			else
			{
			return string.Format(cultureInfo, "{0:C0}", currencyValue);
		}
		}

		/// <summary>
		/// Formats the passed in value to the nearest abbreviation using the localized postfixes.
		/// Commonly used for thousands in currency, so 1000 would format to "1K".
		/// </summary>
		public static string FormatLongForShortCurrency(long currencyValue, bool includeDollarSign=true, int maxAllowedDecimals=1, int allowedWholeDigits=0, int minAbbreviationWhole=0)
		{
			// Index selects the suffix in postfixes and the base in postfixesBase. It stays 0 when
			// allowedWholeDigits is negative, so the full value is shown with no abbreviation.
			int index = 0;
			var newValue = (double)currencyValue;
			if(allowedWholeDigits >= 0)
			{
				var thresholdAmount = allowedWholeDigits;
				if(thresholdAmount < minAbbreviationWhole)
				{
					thresholdAmount = minAbbreviationWhole;
				}
				thresholdAmount++;

				// The divisor is 10^(max(allowedWholeDigits, minAbbreviationWhole) + 1). With the
				// defaults it is 10, so the largest base not above the value is always used: 1500
				// becomes 1.5K.
				var maxAllowedBeforeDecimals = Math.Pow(10, thresholdAmount);
				var len = postfixesBase.Length;
				var definedIndex = 0;
				//only worry about this if we have passed in a minimum threshold
				if(minAbbreviationWhole > 0)
				{
					//find the proper min abbreviation level
					var mappedThreshold = Math.Pow(10, minAbbreviationWhole);
					// minAbbreviationWhole 4 maps to 10000, whose largest base is 1000, so a value
					// of 10000 or more never shows below K.
					if(currencyValue >= mappedThreshold)
					{
						//loop thru and find the new value
						for(int i=len-1; i>0; i--)
						{
							if(mappedThreshold >= postfixesBase[i])
							{
								definedIndex = i;
								break;
							}
						}	
					}
				}
				
				// Picks the largest base not above the value. Values under 1000 keep index 0 and
				// their full value.
				for(int i=len-1; i>0; i--)
				{
					if(currencyValue >= postfixesBase[i])
					{
						index = i;
						newValue = AddWholePartToAbbreviateNumber(currencyValue, ref index, maxAllowedBeforeDecimals, definedIndex);
						break;
					}
				}
				
				
			}
			
			var decimalCount = 0;
			var wholeDiv = 1;
			// Adds decimals one at a time and stops once the rest is below 10^-maxAllowed. So 1.5
			// with two decimals allowed prints "1.5", not "1.50", and 1.04 with one prints "1".
			// Never more than 3 decimals.
			if(maxAllowedDecimals > 0)
			{
				var maxAllowed = Math.Min(3, maxAllowedDecimals);
				var d = newValue;
				var tempCurrent = 0.0;
				switch(maxAllowed)
				{
				case 1:
					tempCurrent = 0.1;
					break;
				case 2:
					tempCurrent = 0.01;
					break;
				case 3:
					tempCurrent = 0.001;
					break;
				default:
					tempCurrent = 0;
					break;
				}
				
				for(int i=0; i<=maxAllowed; i++)
				{
					//stop once the remaining decimals are too small to show
					if(i == maxAllowed || d < (Math.Truncate(d) + tempCurrent))
					{
						decimalCount = i;
						break;
					}
					
					wholeDiv *= 10;
					d = newValue * wholeDiv;
				}				
			}
			
			// This truncates instead of rounding, so 1999 becomes 1.9K and never 2.0K.
			newValue = Math.Truncate(newValue * wholeDiv);
			newValue = newValue / wholeDiv;
			
			//format the newValue as string
			var numberFormatLookup = CasinoUtility.Clamp(decimalCount, 0, numberFormat.Length);
			var newString = newValue.ToString(numberFormat[numberFormatLookup], cultureInfo.NumberFormat);

			if(includeDollarSign)
			{
				return string.Format(shortDollarSignFormat, newString, postfixes[index]);
			}else{
				return string.Format("{0}{1}",newString, postfixes[index]);
			}
		}
	
		/// <summary>
		/// Formats the string price for the local port and for mob where the official purchase != web. It takes the official purchase code and the numeric string
		/// then attempts to localize it using culture info etc.
		/// </summary>
		public static string FormatStringPriceForLocalPrice(string currencyCode, string price)
		{
			var region = System.Globalization.RegionInfo.CurrentRegion;
			decimal parsedPrice;
			object priceValue = decimal.TryParse(price, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedPrice) ? (object)parsedPrice : price;
			// Only when the device region's ISO currency matches currencyCode, ignoring case, is
			// the price written without the code in front. currencyCode must not be null.
			if(region != null && region.ISOCurrencySymbol.ToUpper().Equals(currencyCode.ToUpper()))
			{
				return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:C}", priceValue);
			}
			else
			{
				return currencyCode + " " + string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:F}", priceValue);
			}
		}
		
		
		//picks the abbreviation index so the abbreviated value stays within the allowed whole digits,
		//without going below the minimum abbreviation index, and divides the number by that base
		private static double AddWholePartToAbbreviateNumber(double number, ref int designatedIndex, double wholeDigitsDivisor, int lowerAbbreviationLimit)
		{
			//bound it
			var max = postfixesBase.Length-1;
			designatedIndex = CasinoUtility.Clamp(designatedIndex, 0, max);
			
			//keep abbreviating till the base condition is no longer met, i.e. we're to far out and want 1B not 1000M
			var abbreviated = number / postfixesBase[CasinoUtility.Clamp(designatedIndex-1, 0, max)];
			// Steps down one suffix while the value in the next lower unit is still under
			// wholeDigitsDivisor. With a divisor of 10000, 5,000,000 is 5000 thousands and stays
			// "5,000K". 50,000,000 is 50,000 thousands and becomes "50M".
			while( (abbreviated / wholeDigitsDivisor < 1)  //maximum values for # of whole allowed is too high for the index, i.e. we want 999.5M but it's 999.5B
			       &&
			      (designatedIndex > lowerAbbreviationLimit)) //we dont want to go any lower since we hit the min whole abbreviation digit counts
			{
				designatedIndex--;
				abbreviated = number / postfixesBase[CasinoUtility.Clamp(designatedIndex-1, 0, max)];
			}
			
			
			//abbreviate it by the designated index
			var baseNotLessThanOneDefault = Math.Max(1, postfixesBase[designatedIndex]);
			return number / baseNotLessThanOneDefault;
		}

		/// <summary>
		/// Converts an integer to it's word value (i.e. "101" becomes "one hundred and one")
		/// </summary>
		public static string NumberToWords(int number, bool capitalizeFirst)
		{
			if (number == 0)
			{
				return "zero";
			}
			else if (number < 0)
			{
				// Math.Abs throws OverflowException for int.MinValue.
				return "minus " + NumberToWords(Math.Abs(number), capitalizeFirst);
			}
			
			string words = String.Empty;
			if ((number / 1000000) > 0)
			{
				words = words + NumberToWords(number / 1000000, capitalizeFirst) + " million ";
				number %= 1000000;
			}
			if ((number / 1000) > 0)
			{
				words = words + NumberToWords(number / 1000, capitalizeFirst) + " thousand ";
				number %= 1000;
			}
			if ((number / 100) > 0)
			{
				words = words + NumberToWords(number / 100, capitalizeFirst) + " hundred ";
				number %= 100;
			}
			if (number > 0)
			{
				// "and" is added only when a larger part came first, so 1005 gives "one thousand
				// and five" and 45 gives "forty-five".
				if (words != String.Empty)
					words += "and ";
				string[] units = {
					"zero", "one", "two", "three", "four", "five", "six", "seven", 
					"eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", 
					"fifteen", "sixteen", "seventeen", "eighteen", "nineteen"
				};
				string[] tens = {
					"zero", "ten", "twenty", "thirty", "forty", "fifty", "sixty", 
					"seventy", "eighty", "ninety"
				};
				
				if (number < 20)
				{
					words += units[number];
				}
				else
				{
					words += tens[(number / 10)];
					if ((number % 10) > 0)
						words = words + "-" + units[(number % 10)];
				} 
			}
			if (capitalizeFirst)
				words = Char.ToUpperInvariant(words[0]) + words.Substring(1);
			return words;
		}
		
		/// <summary>
		/// Formats the price multiplier to percentage. Converting numbers like 2.0 into 100%, 1.3 into 30%, etc
		/// </summary>
		public static string FormatMultiplierToPercentage(string multiplier)
		{
			string formattedResult = "0";
			// Null input gives "0%". Convert.ToDecimal parses with the current culture and throws
			// FormatException on non-numeric text.
			if (multiplier != null)
			{
				// We don't want to show 3 decimal places e.g. 11.399999999999999, but we want to
				// show up to 15 decimals if need e.g. 0.12345678911234567
				decimal doubleResult = Convert.ToDecimal(multiplier) - 1;
				// G29 drops trailing zeros, so "1.30" becomes 30.00 and prints as "30%".
				formattedResult = (doubleResult * 100).ToString("G29");
			}
			
			return formattedResult + "%";
		}

		/// <summary>
		/// Formats the price multiplier to percentage.
		/// The default number of significant digits is set to 4, for computing the rounded percentage from decimal. 
		/// Converting numbers like 0.2 into 20%, 0.333333333 into 33.33%
		/// If there are more than 4 number after the decimal point it "rounds" to the first 4.
		/// Had to do this since we can refund back and forth(add refund and subtract refund) and this can cause the price to be off point of a cent.
		/// </summary>
		public static string FormatDecimalToPercentage(string decimalValue, int numOfSignificantDigits=4)
		{
			string formattedResult = "0";
			if (decimalValue != null)
			{
				// Default is: 29 significant digits
				string formatString = "G29";
				decimal doubleResult = Convert.ToDecimal(decimalValue);
				// G counts significant digits, not decimals. "0.333333333" gives 33.33, but
				// "12.34567" gives 1235, and 10000% or more switches to exponent form, such as
				// "1E+04". Counts outside 1 to 29 fall back to G29.
				if (numOfSignificantDigits > 0 && numOfSignificantDigits <= 29)
				{
					formatString = "G" + numOfSignificantDigits;
				}
				else
				{
					Singleton<Log>.instance.Warning("StringFormatUtility.FormatDecimalToPercentage - Number of significant digits is not supported. Using the maximum of 29.");
				}

				formattedResult = (doubleResult * 100).ToString(formatString);
			}
			return formattedResult + "%";
		}

	}
}
