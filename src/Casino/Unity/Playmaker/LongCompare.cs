/*
 * Playmaker action that parses two strings as long values and sends the equal, lessThan or
 * greaterThan event from their comparison. OnEnter compares once and finishes unless everyFrame is
 * set; with everyFrame, OnUpdate repeats the comparison and the event every frame.
 */
using HutongGames.PlayMaker;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory(ActionCategory.Logic)]
	[Tooltip("Sends Events based on the comparison of 2 Longs.")]
	public class LongCompare : FsmStateAction
	{
		[RequiredField]
		public FsmString long1;
		
		[RequiredField]
		public FsmString long2;

		[Tooltip("Event sent if Long 1 equals Long 2")]
		public FsmEvent equal;

		[Tooltip("Event sent if Long 1 is less than Long 2")]
		public FsmEvent lessThan;

		[Tooltip("Event sent if Long 1 is greater than Long 2")]
		public FsmEvent greaterThan;

		public bool everyFrame;

		public override void Reset()
		{
			long1 = string.Empty;
			long2 = string.Empty;
			equal = null;
			lessThan = null;
			greaterThan = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoLongCompare();
			
			if (!everyFrame)
			{
				Finish();
			}			
		}
		
		public override void OnUpdate()
		{
			DoLongCompare();
		}
		
		void DoLongCompare()
		{
			bool conversionSucceeded;

			long long1asLong;
			// On a failed parse TryParse leaves the value at 0, so after the logged error the
			// comparison still runs with 0; comparing "abc" against "5" sends lessThan.
			conversionSucceeded = long.TryParse(long1.Value, out long1asLong);
			this.AssertTrueWithContext(conversionSucceeded, "failed to convert this.long1.Value={0} to a long", long1.Value, "conversion");

			long long2asLong;
			conversionSucceeded = long.TryParse(long2.Value, out long2asLong);
			this.AssertTrueWithContext(conversionSucceeded, "failed to convert this.long2.Value={0} to long", long2.Value, "conversion");

			if (long1asLong == long2asLong)
			{
				Fsm.Event(equal);
				return;
			}
			
			if (long1asLong < long2asLong)
			{
				Fsm.Event(lessThan);
				return;
			}

			if (long1asLong > long2asLong)
			{
				Fsm.Event(greaterThan);
			}
		}
	}
}
