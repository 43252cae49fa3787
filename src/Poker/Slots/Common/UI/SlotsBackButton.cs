/*
 * Logs the player out of the slots session on the first press that PressInsideSelf accepts; the
 * pressed flag makes every later press of this button do nothing.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Slots.Common.Smartfox;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsBackButton : Behavior
    {
        private bool pressed = false;

        public void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown) && pressed == false)
            {
                Singleton<SlotsSession>.instance.LogOut();
                pressed = true;
            }
        }
    }
}
