/*
 * Unity component that owns the slots UI state machine. It asserts that its config is set, creates
 * the machine in Awake and disposes it on destroy. It also relays event names to every
 * PlayMakerFSM beneath it.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsUIFSMManager : Behavior
    {
        public SlotsUIConfig slotsUIConfig;
        public SlotsUIStateMachine slotsUIStateMachine { get; private set; }

        private void Awake()
        {
            Behavior.AssertTrue(slotsUIConfig != null, "this.slotsUIConfig was null", new object[] { LogChannels.Slots, "FSM" });

            slotsUIStateMachine = new SlotsUIStateMachine(this);
        }

        private void OnDestroy()
        {
            if (slotsUIStateMachine != null)
            {
                slotsUIStateMachine.Dispose();
                slotsUIStateMachine = null;
            }
        }

        /// <summary>
        /// The PlayMakerFSMs on this object and its active children are collected on every call, so
        /// FSMs added later are also reached.
        /// </summary>
        public void BroadcastToUIFSMs(string eventName)
        {
            PlayMakerFSM[] fsms = gameObject.GetComponentsInChildren<PlayMakerFSM>();
            foreach (PlayMakerFSM fsm in fsms)
            {
                fsm.SendEvent(eventName);
            }
        }
    }
}
