// Stands in for PlayMaker's FsmState and FsmTransition (HutongGames.PlayMaker): a named state
// with its actions, run in order, and the events that lead out of it to other states.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmTransition
    {
        public string eventName;
        public string toState;

        public FsmTransition() { }

        public FsmTransition(string eventName, string toState)
        {
            this.eventName = eventName;
            this.toState = toState;
        }
    }

    [Serializable]
    public class FsmState
    {
        public string name;
        public List<FsmStateAction> actions = new List<FsmStateAction>();
        public List<FsmTransition> transitions = new List<FsmTransition>();

        public FsmState() { }

        public FsmState(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        internal Fsm Fsm { get; set; }

        /// <summary>The state this event leads to from here, or null.</summary>
        internal string TargetFor(string eventName)
        {
            foreach (FsmTransition transition in transitions)
            {
                if (transition != null && transition.eventName == eventName)
                {
                    return transition.toState;
                }
            }
            return null;
        }
    }
}
