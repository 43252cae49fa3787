/*
 * Runs real PlayMaker state machines built in code and steps them with EngineHost frames, checking
 * that the long-number actions, the transition-message forwarder and a button-bound FSM driver
 * move each machine between states. NewFsm, State and Var build every machine: a GameObject with a
 * PlayMakerFSM whose first listed state starts it, transitions given as event/target pairs, and
 * string fields bound to FSM variables by name. Each test adds its variables before the first
 * RunFrame, since that frame runs the start state's action, and Dispose resets the host after
 * every test.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity.Playmaker;
using Xunit;

namespace Tests.UiLibs
{
    /// <summary>
    /// The game's PlayMaker actions and FSM drivers running inside PlayMakerFSM components.
    /// </summary>
    [Collection("UiLibs")]
    public class PlayMakerActionTests : IDisposable
    {
        /// <summary>
        /// xUnit calls Dispose after each test on that test's own instance, so the reset runs
        /// between any two tests in this class.
        /// </summary>
        public void Dispose()
        {
            EngineHost.Reset();
        }

        /// <summary>
        /// Needs at least one state: states[0] names the start state, so an empty call throws.
        /// </summary>
        private static PlayMakerFSM NewFsm(string name, params FsmState[] states)
        {
            GameObject go = new GameObject(name);
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            fsm.Fsm.states.AddRange(states);
            fsm.Fsm.startState = states[0].name;
            return fsm;
        }

        /// <summary>
        /// eventToState is read in pairs, event name then target state, so ("FINISHED", "Compare")
        /// adds one transition; an odd count throws on the last i + 1.
        /// </summary>
        private static FsmState State(string name, FsmStateAction action, params string[] eventToState)
        {
            FsmState state = new FsmState(name);
            if (action != null)
            {
                state.actions.Add(action);
            }
            for (int i = 0; i < eventToState.Length; i += 2)
            {
                state.transitions.Add(new FsmTransition(eventToState[i], eventToState[i + 1]));
            }
            return state;
        }

        /// <summary>
        /// UseVariable makes the field refer to the FSM string variable with this name rather than
        /// hold a literal, so the tests add a variable of that name to FsmVariables.
        /// </summary>
        private static FsmString Var(string name)
        {
            return new FsmString(name) { UseVariable = true };
        }

        [Fact]
        public void LongActionsWorkOnTheFsmVariablesAndMoveTheFsmByTheirEvents()
        {
            // The operands are strings, so values beyond int range survive: Chips 5000000000 times
            // 3 gives 15000000000.
            LongMultiply multiply = new LongMultiply { long1 = Var("Chips"), long2 = "3", output = Var("Total") };
            LongCompare compare = new LongCompare
            {
                long1 = Var("Total"),
                long2 = "15000000000",
                equal = new FsmEvent("Same"),
                lessThan = new FsmEvent("Less"),
                greaterThan = new FsmEvent("More")
            };
            // Multiply finishes into Compare, whose three events each lead to a different end
            // state, so the active state name tells which comparison result fired.
            PlayMakerFSM fsm = NewFsm("Pot",
                State("Multiply", multiply, "FINISHED", "Compare"),
                State("Compare", compare, "Same", "Equal", "Less", "Below", "More", "Above"),
                State("Equal", null),
                State("Below", null),
                State("Above", null));
            // A global transition lets Recount re-enter Multiply from whichever end state the
            // machine is in.
            fsm.Fsm.globalTransitions.Add(new FsmTransition("Recount", "Multiply"));
            fsm.FsmVariables.stringVariables.Add(new FsmString("Chips") { Value = "5000000000" });
            fsm.FsmVariables.stringVariables.Add(new FsmString("Total"));

            // One frame is enough to run Multiply, follow FINISHED, run Compare and follow its
            // event.
            EngineHost.RunFrame(0.1f);

            // 5,000,000,000 x 3 passes int range and lands on the compared value.
            Assert.Equal("15000000000", fsm.FsmVariables.FindFsmString("Total").Value);
            Assert.Equal("Equal", fsm.ActiveStateName);

            fsm.FsmVariables.FindFsmString("Chips").Value = "6000000000";
            // SendEvent switches state at once, with no further frame before the assert;
            // 6000000000 x 3 = 18000000000 is above 15000000000.
            fsm.SendEvent("Recount");
            Assert.Equal("Above", fsm.ActiveStateName);

            fsm.FsmVariables.FindFsmString("Chips").Value = "1";
            fsm.SendEvent("Recount");
            // 1 x 3 = 3, below the compared value, so Less fires.
            Assert.Equal("3", fsm.FsmVariables.FindFsmString("Total").Value);
            Assert.Equal("Below", fsm.ActiveStateName);
        }

        [Fact]
        public void AnEveryFrameActionWatchesItsVariableUntilItsEventLeavesTheState()
        {
            LongCompare watch = new LongCompare
            {
                long1 = Var("Pot"),
                long2 = "1000",
                equal = new FsmEvent("Same"),
                lessThan = new FsmEvent("Less"),
                greaterThan = new FsmEvent("More"),
                everyFrame = true
            };
            // Only More has a transition; Less, fired while Pot is 10, has none in Watch, so the
            // state stays put.
            PlayMakerFSM fsm = NewFsm("Watcher", State("Watch", watch, "More", "Alert"), State("Alert", null));
            fsm.FsmVariables.stringVariables.Add(new FsmString("Pot") { Value = "10" });

            EngineHost.RunFrame(0.1f);
            EngineHost.RunFrame(0.1f);
            Assert.Equal("Watch", fsm.ActiveStateName);

            fsm.FsmVariables.FindFsmString("Pot").Value = "1001";
            // With everyFrame the compare runs again each frame, so 1001 > 1000 is seen on the
            // next frame and More leaves for Alert.
            EngineHost.RunFrame(0.1f);
            Assert.Equal("Alert", fsm.ActiveStateName);
        }

        [Fact]
        public void ScreenTransitionMessagesBecomeFsmEvents()
        {
            PlayMakerFSM fsm = NewFsm("Screen",
                State("Hidden", null, "zyScreenTransitionOn", "Shown"),
                State("Shown", null, "zyScreenTransitionOff", "Hidden"));
            // The forwarder turns the TransitionOn and TransitionOff messages into the FSM events
            // named in the transitions above.
            fsm.gameObject.AddComponent<FSMTransitionEventForwarder>();
            EngineHost.RunFrame(0.1f);

            fsm.gameObject.BroadcastMessage("TransitionOn");
            Assert.Equal("Shown", fsm.ActiveStateName);

            fsm.gameObject.BroadcastMessage("TransitionOff");
            Assert.Equal("Hidden", fsm.ActiveStateName);
        }

        [Fact]
        public void ClickingAButtonDrivesTheFsmOnlyWhileTheButtonIsEnabled()
        {
            PlayMakerFSM fsm = NewFsm("Door",
                State("Closed", null, "Toggle", "Open"),
                State("Open", null, "Toggle", "Closed"));

            GameObject buttonObject = new GameObject("Button");
            buttonObject.AddComponent<BoxCollider>();
            UIButton button = buttonObject.AddComponent<UIButton>();
            MethodFSMDriver driver = buttonObject.AddComponent<MethodFSMDriver>();
            driver.fsm = fsm;
            driver.eventName = "Toggle";
            // The delegate calls the driver's SendEvent by method name, which sends eventName to
            // fsm; Toggle flips between Closed and Open.
            button.onClick.Add(new EventDelegate(driver, "SendEvent"));
            EngineHost.RunFrame(0.1f);

            Assert.True(UICamera.Click(buttonObject));
            Assert.Equal("Open", fsm.ActiveStateName);

            button.isEnabled = false;
            // A disabled button reports no click and its onClick does not run, so the state stays
            // Open.
            Assert.False(UICamera.Click(buttonObject));
            Assert.Equal("Open", fsm.ActiveStateName);

            button.isEnabled = true;
            UICamera.Click(buttonObject);
            Assert.Equal("Closed", fsm.ActiveStateName);
        }
    }
}
