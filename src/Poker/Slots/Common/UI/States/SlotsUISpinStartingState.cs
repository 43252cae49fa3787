/*
 * Starts a spin. On entry it keeps the screen awake, clears the previous response, marks the model
 * in use and asks it to spin. When the model raises SpinInitiated, the spin sound plays,
 * ReelsStarted becomes accepted and SpinInitiated is broadcast to the UI. ReelsStarted then hands
 * over to the spinning state. A click during this state only cancels auto-spin.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Slots.Common.Auth;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Request;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    public class SlotsUISpinStartingState : SlotsUIState
    {
        private const string Name = "SlotsUISpinStartingState";
        public override string name { get { return Name; } }

        public SlotsUISpinStartingState(SlotsUIStateMachine machine) : base(machine) { }
        
        public override void OnEnter()
        {
            AddSupportedCommand("SpinButtonClicked", OnSpinButtonClicked);

            AllowScreenToSleep(false);

            // Nulled so that SlotsUISpinningState waits for this spin's response rather than
            // reading the last one.
            stateMachine.slotMachineModel.spinResponse = null;
            stateMachine.slotMachineModel.InUse(true);
            stateMachine.slotMachineModel.SpinStarting();
            // Subscribed before Spin is called, so an initiation raised during Spin is caught.
            stateMachine.slotMachineModel.SpinInitiated += new SlotMachineModel.SpinInitiatedHandler(this.OnSpinInitiated);
            stateMachine.slotMachineModel.Spin();
        }

        protected void OnSpinInitiated()
        {
            // One-shot: the handler unsubscribes itself on the first SpinInitiated.
            stateMachine.slotMachineModel.SpinInitiated -= new SlotMachineModel.SpinInitiatedHandler(this.OnSpinInitiated);

            PlaySound(stateMachine.currentSpinModeConfig.spinSound);

            // ReelsStarted is accepted only after the spin is initiated, which ties the reels'
            // start to a spin the model has begun.
            AddSupportedCommand("ReelsStarted", OnReelsStarted);
            stateMachine.BroadcastFSMEvent("SpinInitiated");
        }

        private bool OnReelsStarted(string cmdName, object data)
        {
            // Also unsubscribes SpinInitiated again. Removing a handler that is not attached is a
            // no-op for events.
            RemoveListeners();

            Log.instance.Channel(SlotsUIStateMachine.LogChannel, "OnReelsStarted inside SlotsUISpinStartingState!");
            stateMachine.RequestState(new SlotsUISpinningState(stateMachine));
            
            return true;
        }

        private bool OnSpinButtonClicked(string cmdName, object data)
        {
            // Only the first click is consumed. A later click in this state reaches
            // HandleResponse's unhandled branch.
            RemoveSupportedCommand("SpinButtonClicked");
            stateMachine.autoSpin = false;

            return true;
        }

        private void RemoveListeners()
        {
            RemoveSupportedCommand("SpinButtonClicked");
            RemoveSupportedCommand("ReelsStarted");

            stateMachine.slotMachineModel.SpinInitiated -= new SlotMachineModel.SpinInitiatedHandler(this.OnSpinInitiated);
        }
    }
}
