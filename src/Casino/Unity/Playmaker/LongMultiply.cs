/*
 * Playmaker action that parses two strings as long values, writes their product as a decimal
 * string into output, and finishes in the same frame.
 */
using HutongGames.PlayMaker;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory(ActionCategory.Math)]
	[Tooltip("Multiplies two long values stored in strings and return a long value")]
	public class LongMultiply : FsmStateAction
	{
		[RequiredField]
		public FsmString long1;
		
		[RequiredField]
		public FsmString long2;
		
		[RequiredField]
		public FsmString output;

		public override void Reset()
		{
			long1 = string.Empty;
			long2 = string.Empty;
			output = string.Empty;
		}

		public override void OnEnter()
		{
			bool conversionSucceeded;

			long long1asLong = 0L;
			// An unparsable input logs an error and counts as 0, so "12" times "x" writes "0".
			conversionSucceeded = long.TryParse(long1.Value, out long1asLong);
			this.AssertTrueWithContext(conversionSucceeded, "failed to convert this.long1.Value={0} to long", long1.Value, "conversion");

			long long2asLong = 0L;
			conversionSucceeded = long.TryParse(long2.Value, out long2asLong);
			this.AssertTrueWithContext(conversionSucceeded, "failed to convert this.long2.Value={0} to long", long2.Value, "conversion");

			output.Value = (long1asLong * long2asLong).ToString();
			Finish();
		}
	}
}
