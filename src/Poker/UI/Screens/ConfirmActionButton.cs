using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// The second press of a raise: RaiseActionButton swaps itself for this button, which sends
    /// the raise and swaps the raise button back.
    /// </summary>
    public class ConfirmActionButton : BetActionButton
    {
        /// <summary>
        /// The raise button shown again once the raise is sent.
        /// </summary>
        public GameObject raiseButton;

        public override void OnPress(bool isDown)
        {
            if (!this.PressInsideSelf(isDown))
            {
                return;
            }

            PerformAction();
            // The confirm button hides first, so the raise button's OnEnable finds it hidden.
            gameObject.SetActive(false);
            if (raiseButton != null)
            {
                raiseButton.SetActive(true);
            }
        }
    }
}
