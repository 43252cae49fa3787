using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.UI
{
    /// <summary>
    /// Turns the NGUI presses on this object into events for scripts elsewhere: onPreciseUpPressed
    /// fires when a touch that went down on the button is lifted while still over it, so a touch
    /// dragged off the button does not count.
    /// </summary>
    public class ButtonPressedEventHandler : Behavior
    {
        public delegate void ButtonPressedHandler();

        public event ButtonPressedHandler onPreciseUpPressed;

        private bool isPressed;

        /// <summary>
        /// Sent by NGUI on press and release.
        /// </summary>
        public void OnPress(bool isDown)
        {
            if (isDown)
            {
                isPressed = true;
                return;
            }

            bool wasPressed = isPressed;
            isPressed = false;
            if (wasPressed && this.PressInsideSelf(isDown))
            {
                OnPreciseUp();
            }
        }

        protected virtual void OnPreciseUp()
        {
            if (onPreciseUpPressed != null)
            {
                onPreciseUpPressed();
            }
        }
    }
}
