using UnityEngine;

namespace Wellezo.Casino.UI
{
    /// <summary>
    /// A button whose precise press also sends an event to a PlayMaker FSM (to play its pressed
    /// animation or move a flow on), besides telling the scripts listening to onPreciseUpPressed.
    /// </summary>
    public class ButtonFSMDriver : ButtonPressedEventHandler
    {
        public PlayMakerFSM fsm;

        public string preciseUpEventName = "PreciseUp";

        protected override void OnPreciseUp()
        {
            if (fsm != null && !string.IsNullOrEmpty(preciseUpEventName))
            {
                fsm.SendEvent(preciseUpEventName);
            }

            base.OnPreciseUp();
        }
    }
}
