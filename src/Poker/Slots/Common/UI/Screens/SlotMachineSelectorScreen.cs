/*
 * Screen listing the slot machines to choose from. With no logged-in user, Awake turns off every
 * direct child and requests the login screen asynchronously, so none of the selector is shown to a
 * logged-out player.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI.Screens
{
    [ScreenName("SlotMachineSelectorScreen")]
    public class SlotMachineSelectorScreen : CasinoScreen
    {
        #region Instance Variables

        public const string Name = "SlotMachineSelectorScreen";

        #endregion

        #region Behavior Overrides

        public override void Awake()
        {
            if (CasinoApp.instance.user == null)
            {
                foreach (Transform childTransform in transform)
                {
                    childTransform.gameObject.SetActive(false);
                }
                
                BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync("LoginScreen", false);
            }
        }

        #endregion
    }
}
