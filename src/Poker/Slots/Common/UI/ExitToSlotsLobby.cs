/*
 * Leaves a slot machine. Pressing the control requests the slots selector state and then the
 * previous screen. The Escape key only requests the previous screen and leaves the state machine
 * alone.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Slots;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.Smartfox;
using Wellezo.Poker.Slots.Common.Smartfox.State;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class ExitToSlotsLobby : Behavior
    {
		void OnPress(bool isDown)
        {
            if (isDown)
            {
				// This acts on press down, not release, and the state change is requested before
				// the screen change.
				SlotsSession.instance.stateMachine.RequestState(new SlotsSelectorState(SlotsSession.instance.stateMachine));
				BehaviorSingleton<ScreenManager>.instance.RequestPreviousScreen();
            }
        }
		
        void Update()
		{
		    if (Input.GetKeyDown(KeyCode.Escape))
		    {	
				BehaviorSingleton<ScreenManager>.instance.RequestPreviousScreen();
		    }
		}
    }
}
