/*
 * Base for slots UI components: Start looks for the nearest SlotsUIFSMManager among the parents
 * and takes its state machine, leaving stateMachine null when none is found.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsBehavior : Behavior
    {
        public SlotsUIStateMachine stateMachine { get; protected set; }

        public virtual void Start()
        {
            SlotsUIFSMManager manager = NGUITools.FindInParents<SlotsUIFSMManager>(gameObject);
            if (manager != null)
            {
                stateMachine = manager.slotsUIStateMachine;
            }
        }
    }
}
