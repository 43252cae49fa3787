/*
 * Pressing inside this control starts a lobby-sourced auth flow, tracks a "login"/"secure" click,
 * and sends the secure guest down one of three paths. Cached credentials log in at once, a stored
 * email key alone opens the login screen, and otherwise the account creation screen opens.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Auth.Unity {
public class SecureGuestDispatch : Behavior {
	
	public SecureGuestDispatch() : base()
	{
		return;
	}

    public void OnPress(bool isDown) {
        if (!this.PressInsideSelf(isDown)) {
            return;
        }
        Singleton<PokerRouter>.instance.BeginAuthFlow(Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker.AuthFlowSource.Lobby);
        AuthFlowTracker.instance.OnAuthButtonClick( ztrackPhylumLogin, ztrackGenusSecure );
        GoToCorrectSecureGuestScreen();
    }
    
    /// <summary>
    /// The checks run in order, so cached credentials win over a stored email key; only a user with
    /// neither reaches account creation.
    /// </summary>
    public void GoToCorrectSecureGuestScreen() {
        if (SecureGuestUser.HasCachedCredentials()) {
            string email;
            string password;
            SecureGuestUser.GetCachedCredentials( out email, out password );
            SecureGuestLogin.LoginSecureGuestWithCredentials( email, password );
        }
        else if (SecureGuestUser.HasEmailKey()) {
            SecureGuestLogin.GoToSecureGuestLoginScreen();
        }
        else {
            SecureGuestCreate.GoToSecureGuestCreateScreen();
        }
    }

    private const string ztrackPhylumLogin = "login";
    private const string ztrackGenusSecure = "secure";
}
}
