/*
 * Registers the login screen under its name; Escape dismisses the first non-blocking popup, or
 * quits the application if none was dismissed.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.UI.Screens
{
[ScreenName(Name)]
public class LoginScreen : CasinoScreen
{
    public const string Name = "LoginScreen";

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Singleton<PopupManager>.instance.popupDisplayer.DismissFirstNonBlockingPopup())
            {
                return;
            }
            // Reached only when no popup was dismissed.
            Application.Quit();
        }
    }
}
}
