/*
 * Asks the slot machine model to decrease the bet when DecreaseBet is called.
 */
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
    public class SlotsDecreaseBetListener : SlotsBehavior
    {
		public void DecreaseBet()
		{
			this.stateMachine.slotMachineModel.DecreaseBetAmount();
		}
	}
}
