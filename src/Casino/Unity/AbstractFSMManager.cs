/*
 * Routes game events to PlayMaker state machines: OnGameEvent copies the event's data into
 * same-named FSM variables and then fires the event on each target FSM. A lever read in Awake
 * picks the targets, either the FSMs registered for that event name through SubscribeToEvent or
 * every FSM the subclass returns from GetChildFSMs. Delivery runs under a lock and, in
 * subscription mode, over a copy of the subscriber set. The first instance to wake becomes the
 * static current instance until it is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity
{
    public abstract class AbstractFSMManager : MonoBehaviour, IEventListener
    {
        public const string GlobalListener = "ListenForAllEvents";

        /// <summary>
        /// Set by the first instance to run Awake and cleared only by that instance's OnDestroy. A
        /// later instance never takes over, so this is null after the first is destroyed even if
        /// another instance still exists.
        /// </summary>
        private static AbstractFSMManager internalCurrentInstance = null;

        public static AbstractFSMManager currentInstance
        {
            get
            {
                return internalCurrentInstance;
            }
        }

        private bool onlyBroadcastToSubscribedFsms;
        /// <summary>
        /// A HashSet per event name, so subscribing the same FSM twice keeps one entry and that FSM
        /// receives the event once.
        /// </summary>
        private Dictionary<string, HashSet<PlayMakerFSM>> eventToSubscribedStateMachines = new Dictionary<string, HashSet<PlayMakerFSM>>();
        /// <summary>
        /// A C# lock is re-entrant on one thread, so an event raised on the same thread while
        /// another event is being delivered does not block.
        /// </summary>
        private object gameEventLock;

        protected virtual void Awake()
        {
            onlyBroadcastToSubscribedFsms = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.useFsmSubscription", false);
            SubscribeToGameAbstractionLayer();
            gameEventLock = new object();

            // Unity only allows a scene to have one copy of Casino Udt
            // If we load prelaunch/client-swap there will be 2 copies of this script, one in each scene.
            if (internalCurrentInstance == null)
            {
                internalCurrentInstance = this;
            }
        }

        protected virtual void OnDestroy()
        {
            UnsubscribeFromGameAbstractionLayer();

            if (internalCurrentInstance == this)
            {
                internalCurrentInstance = null;
            }
        }

        public void SubscribeToEvent(string eventName, PlayMakerFSM fsmToSubscribe)
        {
            if (fsmToSubscribe == null)
            {
                return;
            }
            // The error is logged but the method goes on, so an empty name is still stored as a
            // key like any other.
            if (string.IsNullOrEmpty(eventName))
            {
                string gameObjectName = fsmToSubscribe.gameObject == null ? "null" : fsmToSubscribe.gameObject.name;
                Log.instance.Error("AbstractFSMManager: Trying to subscribe to a null or empty event. gameObject={0}", gameObjectName);
            }

            HashSet<PlayMakerFSM> state;
            if (!eventToSubscribedStateMachines.TryGetValue(eventName, out state))
            {
                state = new HashSet<PlayMakerFSM>();
                eventToSubscribedStateMachines[eventName] = state;
            }

            state.Add(fsmToSubscribe);
        }

        public void UnsubscribeFromEvent(string eventName, PlayMakerFSM fsmToUnsubscribe)
        {
            if (fsmToUnsubscribe == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(eventName))
            {
                string gameObjectName = fsmToUnsubscribe.gameObject == null ? "null" : fsmToUnsubscribe.gameObject.name;
                Log.instance.Error("AbstractFSMManager: Trying to unsubscribe from a null or empty event. gameObject={0}", gameObjectName);
            }

            HashSet<PlayMakerFSM> state;
            // An unknown name gets an empty set here, so in subscription mode GetFsmsForEvent
            // later returns an empty copy for it rather than null. Either way nothing is
            // delivered.
            if (!eventToSubscribedStateMachines.TryGetValue(eventName, out state))
            {
                state = new HashSet<PlayMakerFSM>();
                eventToSubscribedStateMachines[eventName] = state;
            }

            state.Remove(fsmToUnsubscribe);
        }

        /// <summary>
        /// Copies each data entry into the FSM variable of the same name, chosen by the value's
        /// type: int to FsmInt, double to FsmFloat (narrowed to float), string to FsmString and
        /// bool to FsmBool. Other types, names with no matching variable, and null data change
        /// nothing. For example, {"bet": 5} sets an FsmInt named bet to 5, but does nothing if the
        /// FSM only has an FsmFloat named bet.
        /// </summary>
        protected virtual void SetFSMVariables(PlayMakerFSM fsm, CheckableDictionary data)
        {
            if (data != null)
            {
                foreach (string key in data.keys)
                {
                    if (data.KeyIsType<int>(key))
                    {
                        HutongGames.PlayMaker.FsmInt fsmVar = fsm.FsmVariables.FindFsmInt(key);
                        if (fsmVar != null)
                        {
                            fsmVar.Value = data.GetInt(key, fsmVar.Value);
                        }
                    }
                    else if (data.KeyIsType<double>(key))
                    {
                        HutongGames.PlayMaker.FsmFloat fsmVar = fsm.FsmVariables.FindFsmFloat(key);
                        if (fsmVar != null)
                        {
                            fsmVar.Value = (float)data.GetDouble(key, fsmVar.Value);
                        }
                    }
                    else if (data.KeyIsType<string>(key))
                    {
                        HutongGames.PlayMaker.FsmString fsmVar = fsm.FsmVariables.FindFsmString(key);
                        if (fsmVar != null)
                        {
                            fsmVar.Value = data.GetString(key, fsmVar.Value);
                        }
                    }
                    else if (data.KeyIsType<bool>(key))
                    {
                        HutongGames.PlayMaker.FsmBool fsmVar = fsm.FsmVariables.FindFsmBool(key);
                        if (fsmVar != null)
                        {
                            fsmVar.Value = data.GetBool(key, fsmVar.Value);
                        }
                    }
                }
            }
        }

        protected virtual bool IsGlobalListener(PlayMakerFSM fsm)
        {
            HutongGames.PlayMaker.FsmBool global = fsm.FsmVariables.FindFsmBool(GlobalListener);
            if (global != null)
            {
                return global.Value;
            }
            return false;
        }

        /// <summary>
        /// Supplies the targets when subscription mode is off. OnGameEvent iterates the returned
        /// list directly, without copying it, and a null list means no delivery.
        /// </summary>
        protected abstract List<PlayMakerFSM> GetChildFSMs();

        /// <summary>
        /// Called from Awake before gameEventLock exists and before currentInstance is set.
        /// UnsubscribeFromGameAbstractionLayer is its counterpart in OnDestroy.
        /// </summary>
        protected abstract void SubscribeToGameAbstractionLayer();

        protected abstract void UnsubscribeFromGameAbstractionLayer();

        /**
         * Implement the IEventListener interface
         *
         * @param eventName - The name of the event fired
         * @param data - The data attached to the event
         *
         **/
        public void OnGameEvent(string eventName, Utility.CheckableDictionary data)
        {
            // Empty names are rejected here, unlike in SubscribeToEvent, so an FSM subscribed
            // under an empty name never receives anything.
            if (string.IsNullOrEmpty(eventName))
            {
                Log.instance.Error("AbstractFSMManager just got an OnGameEvent with a NULL or EMPTY eventName");
                return;
            }

            lock (gameEventLock)
            {
                // In subscription mode this is a fresh copy, so an FSM that subscribes or
                // unsubscribes while handling the event does not alter the set being iterated.
                ICollection<PlayMakerFSM> fsms = GetFsmsForEvent(eventName);
                if (fsms == null)
                {
                    return;
                }

                foreach (PlayMakerFSM fsm in fsms)
                {
                    // Variables are set before the event fires, so the FSM's transition sees the
                    // new values. Every target receives the same data.
                    SetFSMVariables(fsm, data);
                    fsm.Fsm.Event(eventName);
                }
            }
        }

        private ICollection<PlayMakerFSM> GetFsmsForEvent(string eventName)
        {
            if (onlyBroadcastToSubscribedFsms)
            {
                if (eventToSubscribedStateMachines.ContainsKey(eventName))
                {
                    return new HashSet<PlayMakerFSM>(eventToSubscribedStateMachines[eventName]);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return GetChildFSMs();
            }
        }
    }
}
