/*
 * Asks the slot machine model to increase the bank when IncreaseBank is called.
 */
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
    public class SlotsIncreaseBankListener : SlotsBehavior
    {
		public void IncreaseBank()
		{
			this.stateMachine.slotMachineModel.IncreaseBank();
		}
	}
}
