using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.Slots.Common;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// A helper class that provides information about a particular
	/// machine
	/// </summary>
	public class SlotsMachineInfoProvider : SlotsBehavior
	{
		public ReelSymbolContainer reelSymbolContainer;
		
		public override void Start ()
		{
			// Need to run all initialization logic in the base class before doing any configurations.
			// Very important.
			base.Start();
			
			// The model may be absent, so the handler is only attached when both are present;
			// OnDestroy checks the same way.
			if (this.stateMachine != null && this.stateMachine.slotMachineModel != null)
			{
				this.stateMachine.slotMachineModel.MachineTypeChanged += OnMachineTypeChanged;
			}

			// Check if reel symbol container is here locally
			if (this.reelSymbolContainer == null)
			{
				// Falls back to a container on this same object when none was assigned.
				this.reelSymbolContainer = this.gameObject.GetComponent<ReelSymbolContainer>();
			}
		}
		
		public void OnDestroy()
		{
			if (this.stateMachine != null && this.stateMachine.slotMachineModel != null)
			{
				this.stateMachine.slotMachineModel.MachineTypeChanged -= OnMachineTypeChanged;	
			}
		}

		/// <summary>
		/// The machine contained in this view has changed.
		/// </summary>
		private void OnMachineTypeChanged(SlotMachineInfo oldMachineInfo, SlotMachineInfo newMachineInfo)
		{
			// Ignores a change to the same machine info so the container is not set again.
			if (oldMachineInfo == newMachineInfo)
			{
				return;
			}

			//init the ReelSymbolContainer passing it the new machine info
			if (this.reelSymbolContainer != null)
			{
				this.reelSymbolContainer.SetMachineInfo(newMachineInfo);	
			}
			else
			{
				Singleton<Log>.instance.Error("No ReelSymbolContainer attached to "+gameObject.name);
			}
		}										
	}
}
