/*
 * Keeps the reels spinning until the server's spin response exists and a minimum time has passed,
 * polling once a second in a coroutine hosted on the FSM manager. A click with auto-spin off
 * triggers a skill stop as soon as the response arrives. Otherwise the state waits out
 * machineConfig.spinDuration. Either way it ends in the spin-stopping state.
 */
using System.Collections;
using Wellezo.Casino;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    public class SlotsUISpinningState : SlotsUIState
    {
        private const string Name = "SlotsUISpinningState";

        /// <summary>
        /// Set by the first click in this state. The click handler is removed at that point, so
        /// later clicks are not counted.
        /// </summary>
        private bool clickedSpinButtonInState;
        /// <summary>
        /// Counts the one-second polls, including those spent waiting for the response, starting
        /// from 0.
        /// </summary>
        private float currentSpinDuration;

        public override string name { get { return Name; } }

        public SlotsUISpinningState(SlotsUIStateMachine machine) : base(machine)
        {
            clickedSpinButtonInState = false;
            
            AddSupportedCommand("SpinButtonClicked", OnSpinButtonClicked);
        
            // A state is not a MonoBehaviour, so the coroutine runs on the manager. It starts when
            // the state object is constructed.
            stateMachine.fsmManager.StartCoroutine(CheckForSpinResponse());
        }
        
        private bool OnSpinButtonClicked(string cmdName, object data)
        {
            RemoveSupportedCommand("SpinButtonClicked");
            
            clickedSpinButtonInState = true;
            return true;
        }
        
        private IEnumerator CheckForSpinResponse()
        {
            while (true)
            {
                if (stateMachine.slotMachineModel.spinResponse == null)
                {
                    // Waiting time counts toward the minimum. For example, with spinDuration 3 and
                    // the response arriving after 2 polls, one more poll brings the count to 3,
                    // and 3 < 3 fails, so the response is processed after about 3 seconds.
                    currentSpinDuration++;
                    yield return new UnityEngine.WaitForSeconds(1);
                }
                else
                {
                    // A skill stop skips whatever minimum time remains.
                    if (clickedSpinButtonInState && stateMachine.autoSpin == false)
                    {
                        Log.instance.Channel(SlotsUIStateMachine.LogChannel, "Performing skill stop in SlotsUISpinningState");
                        stateMachine.BroadcastFSMEvent("SkillStopInitiated");
                        
                        TransitionToSpinStopState();
                        yield break;
                    }
                    
                    if (currentSpinDuration < stateMachine.machineConfig.spinDuration)
                    {
                        currentSpinDuration++;
                        yield return new UnityEngine.WaitForSeconds(1);
                    }
                    else
                    {
                        ProcessSpinResponse();
                        yield break;
                    }
                }
            }
        }
        
        private void ProcessSpinResponse()
        {
            RemoveListeners();
            
            Log.instance.Channel(SlotsUIStateMachine.LogChannel, "Received spin response in SlotsUISpinningState");

            // A click during auto-spin does not skill-stop. It lets this spin run its full time
            // and ends the auto-spin run.
            if (clickedSpinButtonInState == true && stateMachine.autoSpin == true)
            {
                stateMachine.autoSpin = false;
            }

            TransitionToSpinStopState();
        }
        
        private void RemoveListeners()
        {
            RemoveSupportedCommand("SpinButtonClicked");
        }

        private void TransitionToSpinStopState()
        {
            stateMachine.RequestState(new SlotsUISpinStoppingState(stateMachine));
        }
    }
}
