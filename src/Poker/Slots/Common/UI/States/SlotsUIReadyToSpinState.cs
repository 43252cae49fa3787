/*
 * Waits for the spin button. A click starts a single spin and a hold starts auto-spin, each
 * playing its configured button sound and moving to the spin-starting state.
 */
using Wellezo.Poker.Slots.Common.Auth;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    public class SlotsUIReadyToSpinState : SlotsUIState
    {
        private const string Name = "SlotsUIReadyToSpinState";
        public override string name { get { return Name; } }

        public SlotsUIReadyToSpinState(SlotsUIStateMachine machine) : base(machine)
        {
            AddSupportedCommand("SpinButtonClicked", OnSpinButtonClicked);
            AddSupportedCommand("SpinButtonHeld", OnSpinButtonHeld);
        }
        
        /// <summary>
        /// The commands registered in the constructor are removed on exit, so this state stops
        /// reacting once it is replaced.
        /// </summary>
        public override void OnExit()
        {
            RemoveSupportedCommand("SpinButtonClicked");
            RemoveSupportedCommand("SpinButtonHeld");
        }
        
        private bool OnSpinButtonClicked(string cmdName, object data)
        {         
            PlaySound(stateMachine.machineConfig.spinButtonClickSound);
            // A click always clears autoSpin, so only a hold starts an auto-spin run.
            stateMachine.autoSpin = false;
            stateMachine.RequestState(new SlotsUISpinStartingState(stateMachine));
            
            return true;
        }
        
        private bool OnSpinButtonHeld(string cmdName, object data)
        {
            PlaySound(stateMachine.machineConfig.spinButtonHoldSound);
            stateMachine.autoSpin = true;
            stateMachine.RequestState(new SlotsUISpinStartingState(stateMachine));

            return true;
        }
    }
}
