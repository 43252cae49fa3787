/*
 * Asks the slot machine model to increase the bet amount when IncreaseBet is called.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
    public class SlotsIncreaseBetListener : SlotsBehavior
    {
		public void IncreaseBet()
		{
			this.stateMachine.slotMachineModel.IncreaseBetAmount();
		}
	}
}
