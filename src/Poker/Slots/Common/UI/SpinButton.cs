using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Basically, an extension of a UIImageButton object that is serving as an assistance mechanism 
	/// for the Playmaker GUI.
	/// 
	/// Right now, we were built primarily to swap out whatever content this widget surfaces upon
	/// a state change.
	/// 
	/// We will SendEvent when the button is clicked.
	/// 
	/// We will BroadcastEvent when the button is held for an extended period of time.
	/// </summary>
	public class SpinButton : SlotsBehavior
	{		
		public float holdTime;
		private float triggerTime;

		public UISprite sprite;
		public string upSpriteName;
		public string downSpriteName;
		public string autoSpinSpriteName;
		public string freeSpinUpSpriteName;
		public string freeSpinDownSpriteName;
		
		private bool holdTriggered;
		private bool buttonPressed;
		private bool inFreeSpin;
		private bool inAutoSpin;

		public override void Start ()
		{
			base.Start ();

			// Start and OnDestroy expect stateMachine and its model to be set; unlike
			// SlotsMachineInfoProvider there is no null check here.
			stateMachine.slotMachineModel.MachineTypeChanged += OnMachineTypeChanged;
		}

		protected void OnDestroy()
		{			
			stateMachine.slotMachineModel.MachineTypeChanged -= OnMachineTypeChanged;			
		}
		
		private void OnPress(bool pressed)
		{
			if (pressed)
			{
				sprite.spriteName = inFreeSpin ? freeSpinDownSpriteName : downSpriteName;
				// The hold counts from the moment of press; Update compares against this time.
				triggerTime = Time.time + holdTime;
			}
			else
			{
				// After a hold has fired, the release does not also send a click, and auto-spin
				// stays on.
				if (!holdTriggered)
				{
					sprite.spriteName = inFreeSpin ? freeSpinUpSpriteName : upSpriteName;
					this.stateMachine.SendEvent("SpinButtonClicked", new object());	
					// A plain tap ends auto-spin.
					inAutoSpin = false;
				}
				holdTriggered = false;
			}
			
			buttonPressed = pressed;
		}
		
		/// <summary>
		/// Checking to see if this UIImageButton has remained clicked for long enough to consider it "held".
		/// 
		/// </summary>
		public void Update ()
		{
			// Holding never starts auto-spin during free spins. Clearing buttonPressed makes the
			// hold fire once per press.
			if (buttonPressed && !inFreeSpin && Time.time > triggerTime)
			{
				holdTriggered = true;
				buttonPressed = false;
				inAutoSpin = true;
				sprite.spriteName = autoSpinSpriteName;
				this.stateMachine.BroadcastFSMEvent("SpinButtonHeld");				
			}		
		}
		
		/// <summary>
		/// Upon matching POWER machine type change sprite of image button to indicating toggling power mode
		/// </summary>
		
		private void OnMachineTypeChanged(SlotMachineInfo oldMachineInfo, SlotMachineInfo newMachineInfo) {
			
			// FREE and POWER machines both use the free-spin look and turn hold detection off.
			if(newMachineInfo.machineType == "FREE" || newMachineInfo.machineType == "POWER") {
				inFreeSpin = true;
				sprite.spriteName = freeSpinUpSpriteName;
			} else {
				inFreeSpin = false;
				// Leaving free spin brings back the auto-spin image if auto-spin is still on.
				sprite.spriteName = inAutoSpin ? autoSpinSpriteName : upSpriteName;
			}
		}
	}
}
