// Stands in for PlayMaker's Fsm (HutongGames.PlayMaker): the state machine a PlayMakerFSM runs.
// Its layout (states with their actions and transitions, global transitions, variables, start
// state) is plain data that a view description or a test fills. Start enters the start state;
// Event moves along the active state's transition (or a global one) for that event: the old
// state's actions get OnExit, the new state's OnEnter in order. Update runs OnUpdate on the
// actions that haven't finished; when all have finished the FSM sends itself FINISHED.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class Fsm
    {
        /// <summary>
        /// Here a chain of events raised from inside other events stops at 64 nested transitions
        /// and is logged as an error. PlayMaker itself counts state transitions per frame against
        /// the FSM's Max Loop Count, which is 1000 by default.
        /// </summary>
        private const int MaxNestedEvents = 64;

        public string name = "FSM";
        public string startState;
        public List<FsmState> states = new List<FsmState>();
        public List<FsmTransition> globalTransitions = new List<FsmTransition>();
        public FsmVariables variables = new FsmVariables();
        public bool restartOnEnable = true;

        [NonSerialized] private MonoBehaviour owner;
        [NonSerialized] private FsmState activeState;
        [NonSerialized] private bool started;
        [NonSerialized] private int eventDepth;

        private static FsmEventData eventData = new FsmEventData();

        /// <summary>Values sent along with the next event (shared by all FSMs).</summary>
        public static FsmEventData EventData
        {
            get { return eventData; }
            set { eventData = value ?? new FsmEventData(); }
        }

        internal MonoBehaviour Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        internal GameObject GameObject
        {
            get { return owner == null ? null : owner.gameObject; }
        }

        public FsmVariables Variables
        {
            get { return variables ?? (variables = new FsmVariables()); }
        }

        public bool RestartOnEnable
        {
            get { return restartOnEnable; }
            set { restartOnEnable = value; }
        }

        internal bool Started
        {
            get { return started; }
        }

        public string ActiveStateName
        {
            get { return activeState == null ? string.Empty : activeState.Name; }
        }

        internal FsmState GetState(string stateName)
        {
            foreach (FsmState state in states)
            {
                if (state != null && state.Name == stateName)
                {
                    return state;
                }
            }
            return null;
        }

        public FsmBool GetFsmBool(string variableName)
        {
            return Variables.GetFsmBool(variableName);
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
            {
                return null;
            }
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return GameObject;
            }
            return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
        }

        /// <summary>Enters the start state (the first state when none is named).</summary>
        public void Start()
        {
            BindActions();
            FsmState first = GetState(startState);
            if (first == null && states.Count > 0)
            {
                first = states[0];
            }
            if (first == null)
            {
                return;
            }
            started = true;
            EnterState(first);
        }

        /// <summary>Leaves the active state (OnExit of its actions); events are ignored until Start.</summary>
        public void Stop()
        {
            FsmState state = activeState;
            activeState = null;
            started = false;
            if (state != null)
            {
                ExitState(state);
            }
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
            {
                Event(fsmEvent.Name);
            }
        }

        public void Event(string eventName)
        {
            if (string.IsNullOrEmpty(eventName) || activeState == null)
            {
                return;
            }
            string target = activeState.TargetFor(eventName);
            if (target == null)
            {
                foreach (FsmTransition transition in globalTransitions)
                {
                    if (transition != null && transition.eventName == eventName)
                    {
                        target = transition.toState;
                        break;
                    }
                }
            }
            if (target == null)
            {
                return;
            }
            FsmState next = GetState(target);
            if (next == null)
            {
                Debug.LogError("Fsm.Event: state \"" + target + "\" for event \"" + eventName + "\" not found in " + name);
                return;
            }
            if (eventDepth >= MaxNestedEvents)
            {
                Debug.LogError("Fsm.Event: too many nested events in " + name + " at event \"" + eventName + "\"");
                return;
            }
            eventDepth++;
            try
            {
                FsmState previous = activeState;
                activeState = null;
                ExitState(previous);
                EnterState(next);
            }
            finally
            {
                eventDepth--;
            }
        }

        /// <summary>One frame: OnUpdate of the unfinished actions, then FINISHED once all are done.</summary>
        internal void Update()
        {
            FsmState state = activeState;
            if (state == null)
            {
                return;
            }
            foreach (FsmStateAction action in state.actions.ToArray())
            {
                if (action == null || action.Finished)
                {
                    continue;
                }
                action.OnUpdate();
                if (activeState != state)
                {
                    return;
                }
            }
            CheckFinished(state);
        }

        /// <summary>
        /// Takes the FSM for the owner. Actions still held by another FSM (a copy made by
        /// Instantiate shares them with its original) are replaced by copies of their own.
        /// </summary>
        internal void Init(MonoBehaviour owner)
        {
            this.owner = owner;
            foreach (FsmState state in states)
            {
                if (state == null)
                {
                    continue;
                }
                for (int i = 0; i < state.actions.Count; i++)
                {
                    FsmStateAction action = state.actions[i];
                    if (action != null && action.Fsm != this)
                    {
                        action = action.Copy();
                        action.Fsm = this;
                        state.actions[i] = action;
                    }
                }
            }
        }

        private void EnterState(FsmState state)
        {
            activeState = state;
            foreach (FsmStateAction action in state.actions)
            {
                if (action != null)
                {
                    action.Finished = false;
                }
            }
            foreach (FsmStateAction action in state.actions.ToArray())
            {
                if (action == null)
                {
                    continue;
                }
                action.OnEnter();
                if (activeState != state)
                {
                    return;
                }
            }
            CheckFinished(state);
        }

        private static void ExitState(FsmState state)
        {
            foreach (FsmStateAction action in state.actions.ToArray())
            {
                if (action != null)
                {
                    action.OnExit();
                }
            }
        }

        private void CheckFinished(FsmState state)
        {
            foreach (FsmStateAction action in state.actions)
            {
                if (action != null && !action.Finished)
                {
                    return;
                }
            }
            if (activeState == state)
            {
                Event(FsmEvent.FinishedName);
            }
        }

        /// <summary>
        /// Gives each action its FSM and state, and swaps each variable field that names a variable
        /// (UseVariable with a Name, an FsmVar's variableName, an FsmOwnerDefault's GameObject) for
        /// the FSM's variable of that name, or the global one; an FsmProperty's string likewise.
        /// </summary>
        private void BindActions()
        {
            foreach (FsmState state in states)
            {
                if (state == null)
                {
                    continue;
                }
                state.Fsm = this;
                for (int i = 0; i < state.actions.Count; i++)
                {
                    FsmStateAction action = state.actions[i];
                    if (action == null)
                    {
                        continue;
                    }
                    if (action.Fsm != null && action.Fsm != this)
                    {
                        action = action.Copy();
                        state.actions[i] = action;
                    }
                    action.Fsm = this;
                    action.State = state;
                    BindFields(action);
                }
            }
        }

        private void BindFields(FsmStateAction action)
        {
            for (Type type = action.GetType(); type != null && type != typeof(FsmStateAction); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(action);
                    NamedVariable variable = value as NamedVariable;
                    if (variable != null)
                    {
                        NamedVariable found = FindNamed(variable);
                        if (found != null && field.FieldType.IsInstanceOfType(found))
                        {
                            field.SetValue(action, found);
                        }
                        continue;
                    }
                    FsmVar fsmVar = value as FsmVar;
                    if (fsmVar != null)
                    {
                        if (!string.IsNullOrEmpty(fsmVar.variableName))
                        {
                            NamedVariable found = FindVariable(fsmVar.variableName);
                            if (found != null)
                            {
                                fsmVar.NamedVar = found;
                            }
                        }
                        continue;
                    }
                    FsmProperty property = value as FsmProperty;
                    if (property != null)
                    {
                        FsmString found = property.StringParameter == null ? null : FindNamed(property.StringParameter) as FsmString;
                        if (found != null)
                        {
                            property.StringParameter = found;
                        }
                        continue;
                    }
                    FsmOwnerDefault ownerDefault = value as FsmOwnerDefault;
                    if (ownerDefault != null && ownerDefault.GameObject != null)
                    {
                        FsmGameObject found = FindNamed(ownerDefault.GameObject) as FsmGameObject;
                        if (found != null)
                        {
                            ownerDefault.GameObject = found;
                        }
                    }
                }
            }
        }

        private NamedVariable FindNamed(NamedVariable variable)
        {
            if (!variable.UseVariable || string.IsNullOrEmpty(variable.Name))
            {
                return null;
            }
            NamedVariable found = FindVariable(variable.Name);
            return found != null && found.GetType() == variable.GetType() ? found : null;
        }

        private NamedVariable FindVariable(string variableName)
        {
            return Variables.GetVariable(variableName) ?? PlayMakerGlobals.Instance.Variables.GetVariable(variableName);
        }
    }
}
