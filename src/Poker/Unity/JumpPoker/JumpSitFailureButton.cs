/*
 * When a press on this button passes the PressInsideSelf check, records a jump start from the
 * failure banner, then requests the "jumpNow" destination.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Poker.StatTracking;
using Wellezo.Casino;

namespace Wellezo.Poker.Unity.JumpPoker
{
    public class JumpSitFailureButton : Behavior 
    {
        void OnPress(bool isPressed)
        {
            if(this.PressInsideSelf(isPressed))
            {
            	JumpFlow.JumpStartedFromFailureBanner();
            	PokerRouter.instance.RequestDestination("jumpNow", null);
            }
        }
    }
}
