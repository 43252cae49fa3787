using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.UI
{
    /// <summary>
    /// A button inside a scroll view: a tap calls the method named methodName on this object,
    /// but a touch that moved further than dragThreshold is taken as a scroll and calls nothing.
    /// </summary>
    public class DraggableButtonScript : Behavior
    {
        public string methodName;

        /// <summary>
        /// Distance, in UI units, a touch may move and still count as a tap.
        /// </summary>
        public float dragThreshold = 10f;

        private bool isPressed;
        private float draggedDistance;

        public void OnPress(bool isDown)
        {
            if (isDown)
            {
                isPressed = true;
                draggedDistance = 0f;
                return;
            }

            bool wasTap = isPressed && draggedDistance <= dragThreshold;
            isPressed = false;
            if (wasTap && this.PressInsideSelf(isDown))
            {
                if (string.IsNullOrEmpty(methodName))
                {
                    Singleton<Log>.instance.Warning("DraggableButtonScript on {0} has no method to call", name);
                    return;
                }
                gameObject.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void OnDrag(Vector2 delta)
        {
            if (isPressed)
            {
                draggedDistance += delta.magnitude;
            }
        }
    }
}
