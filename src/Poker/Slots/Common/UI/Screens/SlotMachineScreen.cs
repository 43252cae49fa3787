/*
 * Screen for playing a slot machine; when no user is logged in, it hides its content and asks the
 * screen manager for the login screen instead.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI.Screens
{
    [ScreenName("SlotMachineScreen")]
    public class SlotMachineScreen : CasinoScreen
    {
        #region Instance Variables

        public const string Name = "SlotMachineScreen";

        #endregion

        /// <summary>
        /// Every theme maps to the same screen name; the theme argument is not read.
        /// </summary>
        public static string GetScreenNameFromTheme(string theme)
        {
            return Name;
        }

        #region Behavior Overrides

        public override void Awake()
        {
            if (CasinoApp.instance.user == null)
            {
                // Only direct children are deactivated; the screen object itself stays active.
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
