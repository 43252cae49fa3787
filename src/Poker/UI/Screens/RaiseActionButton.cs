/*
 * A raise button that swaps itself for a confirm button. A press inside it moves the confirm
 * button to its position, shows that button and hides itself. When re-enabled while the confirm
 * button is still active, it hides itself again, so the two are never shown together.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Bet action button.
    /// </summary>
    public class RaiseActionButton : BetActionButton
    {
        [SerializeField]
        [RequireField]
        private ConfirmActionButton confirmButton;

        public override void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                confirmButton.gameObject.transform.position = gameObject.transform.position;
                confirmButton.gameObject.SetActive(true);
                gameObject.SetActive(false);
            }
        }

        #region MonoBehaviour Methods

        private void OnEnable()
        {
            if (confirmButton.gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        #endregion
    }
}
