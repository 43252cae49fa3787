/*
 * Counts a label toward the current bet whenever the slot machine's bet model reports a change,
 * and ignores the old value. The handler is removed on destroy.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.Auth;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
    public class SlotsBetAmountChangedListener : SlotsLabelIncrementer
    {
		public override void Start() 
		{
			base.Start();

			// The label is not set at Start, only on the first change after it.
			this.stateMachine.slotMachineModel.betModel.BetAmountChanged += this.IncrementBetAmount;
		}

		void IncrementBetAmount(long oldVal, long newVal) 
		{
			this.IncrementToAmount(newVal);
		}

		void OnDestroy()
		{
			if (stateMachine != null)
			{
				stateMachine.slotMachineModel.betModel.BetAmountChanged -= this.IncrementBetAmount;
			}
		}
	}
}
