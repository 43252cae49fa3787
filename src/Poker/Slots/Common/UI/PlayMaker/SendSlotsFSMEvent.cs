/*
 * Broadcasts a named event to the slots UI state machine of a chosen GameObject when a PlayMaker
 * state is entered. OnEnter first resolves the owner through Initialize, which caches the
 * SlotsBehavior's state machine. It then sends the event or logs why it could not, and finishes
 * the action in the same call so the state moves on at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using Wellezo.Casino;
using Wellezo.Core.Util;

namespace Wellezo.Poker.Slots.Common.UI.PlayMaker
{
    [ActionCategory("Slots")]
    [Tooltip("Sends Slots FSM event.")]
    public class SendSlotsFSMEvent : FsmStateAction
    {
        public const string LogChannel = "SlotsDebug";

        /// <summary>
        /// The owner of the SlotsBehavior being used.
        /// </summary>
        [RequiredField]
        [Tooltip("GameObject that has a SlotsBehavior attached")]
        [CheckForComponent(typeof(SlotsBehavior))]
        public FsmOwnerDefault ownerGameObject;

        /// <summary>
        /// Simple name of Slots FSM event, without namespace
        /// </summary>
        [Tooltip("The name of the event to send")]
        [RequiredField]
        public FsmString eventName;

        protected GameObject cachedGameObject = null;
        protected SlotsUIStateMachine cachedUIStateMachine = null;
        protected NamedVariable targetVariable = null;

        public override void Reset()
        {
            ownerGameObject = null;
            eventName = string.Empty;
        }

        public override void OnEnter()
        {
            Initialize();

            // A null machine means no SlotsBehavior was found on the owner, or no owner had been
            // resolved before any machine was cached.
            if (cachedUIStateMachine != null)
            {
                if (!string.IsNullOrEmpty(eventName.ToString()))
                {
                    cachedUIStateMachine.BroadcastFSMEvent(eventName.ToString());
                }
                else
                {
                    Log.instance.Channel(LogChannel, "No Slots FSM event is specified!");
                }
            }
            else
            {
                Log.instance.Channel(LogChannel, "SlotsUIStateMachine is null!");
            }

            // Finish runs on every path, including the logged failures, so the action never waits
            // for a later frame.
            Finish();
        }

        protected void Initialize()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(ownerGameObject);
            if (go == null)
            {
                return;
            }

            // The lookup runs only when the owner changes; a null owner returns early and keeps
            // whatever machine was cached on an earlier entry.
            if (go != cachedGameObject)
            {
                // The new owner is recorded before the component check, so an owner without a
                // SlotsBehavior is not searched again on later entries and the previous machine
                // stays cached.
                cachedGameObject = go;

                SlotsBehavior slotsBehavior = go.GetComponent<SlotsBehavior>();
                if (slotsBehavior == null)
                {
                    return;
                }

                cachedUIStateMachine = slotsBehavior.stateMachine;
            }
        }      
    }
}
