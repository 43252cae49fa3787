/*
 * Disables a button while the slot machine is in use and enables it when the machine is free. The
 * current state is applied at Start, and the button then follows the model's MachineUsageChanged
 * event until it is destroyed.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class ButtonLocker : SlotsBehavior
	{
		public UIButton button;
		
		public override void Start()
		{
			base.Start();

			AssertTrue(button != null, "this.button was null", "slots");
			this.LockAccordingToUsageState(stateMachine.slotMachineModel.isInUse);
			this.stateMachine.slotMachineModel.MachineUsageChanged += this.LockAccordingToUsageState;
		}

		protected void OnDestroy()
		{
			if (this.stateMachine != null)
			{
				// The handler must be removed here, or the model keeps calling into this destroyed
				// component.
				this.stateMachine.slotMachineModel.MachineUsageChanged -= this.LockAccordingToUsageState;
			}
		}

		public void LockAccordingToUsageState(bool machineInUse)
		{
			this.button.isEnabled = !machineInUse;
		}
	}
}
