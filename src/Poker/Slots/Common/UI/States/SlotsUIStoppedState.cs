using System.Collections;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    /// <summary>
    /// The reels stand still: after the machine is joined and after each payout. The machine is
    /// free and the screen may sleep. The spin button starts a spin as in
    /// SlotsUIReadyToSpinState; while autospin is on, the next spin starts on the next frame.
    /// </summary>
    public class SlotsUIStoppedState : SlotsUIReadyToSpinState
    {
        private const string Name = "SlotsUIStoppedState";
        public override string name { get { return Name; } }

        public SlotsUIStoppedState(SlotsUIStateMachine machine) : base(machine)
        {
        }

        public override void OnEnter()
        {
            AllowScreenToSleep(true);
            stateMachine.slotMachineModel.InUse(false);

            if (stateMachine.autoSpin)
            {
                // States must not change state inside OnEnter, so the next spin waits a frame.
                stateMachine.fsmManager.StartCoroutine(StartNextAutoSpin());
            }
        }

        private IEnumerator StartNextAutoSpin()
        {
            yield return null;
            if (stateMachine.currentState == this && stateMachine.autoSpin)
            {
                stateMachine.RequestState(new SlotsUISpinStartingState(stateMachine));
            }
        }
    }
}
