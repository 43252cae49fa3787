/*
 * Declares the secure guest login screen and reports an "existing" view to the auth flow tracker
 * on Start.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
[Wellezo.Casino.Unity.UI.ScreenName(Name)]
public class SecureGuestLoginScreen : Wellezo.Casino.Unity.UI.CasinoScreen
{
    public const string Name = "SecureGuestLoginScreen";

    public void Start()
    {
       Singleton<AuthFlowTracker>.instance.OnAuthScreenView("existing", null);
    }
    
}

} //Wellezo.Poker.UI.Screens
