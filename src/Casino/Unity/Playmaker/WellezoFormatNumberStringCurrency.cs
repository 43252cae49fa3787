/*
 * Parses a numeric string into a long and writes a currency-formatted string to the output
 * variable. A flag chooses between long dollar formatting and abbreviated short formatting. A
 * parse failure is logged and the action finishes with the output unchanged.
 */
using System;
using HutongGames.PlayMaker;
using Wellezo.Casino.Unity.Playmaker;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory("StringFormat")]
	[Tooltip("Takes a number and transforms it to a Currency String")]
	public class WellezoFormatNumberStringCurrency : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmString inputNumberString;

		[UIHint(UIHint.Variable)]
		public FsmString outputString;

		public bool useLongCurrency;

		public int minAbbreviation;

		public bool showDollar = true;

		public int maxWhole;

		public int maxDecimals;

		public override void OnEnter()
		{
			FSMUtilities.AssertTrueWithContext(this, inputNumberString != null, "No input number has been set");
			FSMUtilities.AssertTrueWithContext(this, outputString != null, "No output string has been set");
			long inputLong = 0L;
			try
			{
				// Only whole numbers in the Int64 range parse. "12.5" throws FormatException and
				// "9223372036854775808" throws OverflowException, while a null string converts to
				// 0.
				inputLong = Convert.ToInt64(inputNumberString.Value);
			}
			catch (FormatException exception)
			{
				FSMUtilities.LogExceptionWithContext(this, exception, "Input string='{0}' is not a number", inputNumberString.Value);
				Finish();
				return;
			}
			catch (OverflowException exception)
			{
				FSMUtilities.LogExceptionWithContext(this, exception, "Input string='{0}' cannot fit in an int64 (long)", inputNumberString.Value);
				Finish();
				return;
			}
			if (useLongCurrency)
			{
				// The long format always passes true and uses none of showDollar, maxWhole,
				// maxDecimals or minAbbreviation.
				outputString.Value = StringFormatUtility.FormatLongForDollarCurrency(inputLong, true);
			}
			else
			{
				// The argument order puts maxDecimals before maxWhole, which differs from the
				// order in which the fields are declared.
				outputString.Value = StringFormatUtility.FormatLongForShortCurrency(inputLong, showDollar, maxDecimals, maxWhole, minAbbreviation);
			}
			Finish();
		}
	}
}
