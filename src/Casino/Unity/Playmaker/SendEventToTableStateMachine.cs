/*
 * Looks up the cached poker table feature and fires the configured event name on its table state
 * machine, then finishes the action. Finish runs only after the event is fired, so a missing
 * feature, state machine or event name logs a warning and leaves the action unfinished.
 */
using HutongGames.PlayMaker;
using Wellezo.Casino.Unity.Playmaker;
using Wellezo.Poker.Table;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory("StateMachine")]
	[Tooltip("Sends an event through the table state machine")]
	public class SendEventToTableStateMachine : FsmStateAction
	{
		[UIHint(UIHint.FsmString)]
		public FsmString eventName;

		public override void Reset()
		{
			eventName = null;
		}

		public override void OnEnter()
		{
			PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>();
			if (cached == null || cached.tableStateMachine == null)
			{
				FSMUtilities.LogWarningWithContext(this, "Table feature or Table state machine is null in SendEventToTableStateMachine.OnEnter()");
			}
			else if (eventName == null || eventName.Value == null)
			{
				FSMUtilities.LogWarningWithContext(this, "Event name has not been set.");
			}
			else
			{
				cached.tableStateMachine.FireEvent(eventName.Value, null);
				Finish();
			}
		}
	}
}
