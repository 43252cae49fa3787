using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI
{
    /// <summary>
    /// Not much here, most of the work for this is done in PokerRouter.cs
    /// This just allows the ButtonClicker audio to exist along side the request
    /// to switch destination.
    /// </summary>
    public class PokerGotoDestinationButton : Behavior
    {
        [SerializeField]
        private string destination;

        [SerializeField]
        private string additionalData;

        private void OnPress(bool isPressed)
        {
            // Acts only on release, while enabled, with a destination set, and with the touch
            // still over this object. A press that slides off does nothing.
            if (!isPressed && this.enabled && !string.IsNullOrEmpty(this.destination) &&
                UICamera.currentTouch.current == this.gameObject)
            {
                Singleton<PokerRouter>.instance.RequestDestination(this.destination, this.additionalData);
            }
        }
    }
}
