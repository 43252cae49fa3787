/*
 * Broadcasts SpinStopInitiated so the UI stops the reels, then waits for ReelsStopped before
 * stopping the spin-mode sound and moving to payout. A click while stopping cancels auto-spin and
 * stays registered, so repeated clicks are all accepted.
 */
using Wellezo.Casino;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    public class SlotsUISpinStoppingState : SlotsUIState
    {
        private const string Name = "SlotsUISpinStoppingState";
        public override string name { get { return Name; } }

        public SlotsUISpinStoppingState(SlotsUIStateMachine machine) : base(machine)
        {
            AddSupportedCommand("SpinButtonClicked", OnSpinButtonClicked);
            AddSupportedCommand("ReelsStopped", OnReelsStopped);
        }
        
        public override void OnEnter()
        {
            stateMachine.BroadcastFSMEvent("SpinStopInitiated");
        }
        
        private bool OnSpinButtonClicked(string cmdName, object data)
        {
            stateMachine.autoSpin = false;
            return true;
        }

        private bool OnReelsStopped(string cmdName, object data)
        {
            RemoveListeners();

            // The spin sound started in SlotsUISpinStartingState is stopped here, once all reels
            // have halted.
            StopSound(stateMachine.currentSpinModeConfig.spinSound);
			stateMachine.RequestState(new SlotsUIPayingOutState(stateMachine));

            return true;
        }

        private void RemoveListeners()
        {
            RemoveSupportedCommand("SpinButtonClicked");
            RemoveSupportedCommand("ReelsStopped");
        }
    }
}
