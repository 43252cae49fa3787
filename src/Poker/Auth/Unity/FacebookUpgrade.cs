/*
 * Pressing inside this control logs the current user out and, when that user's logout event fires,
 * starts a lobby-sourced auth flow and then a Facebook login. The handler is attached just before
 * LogOut and removes itself on its first call, so each press triggers one Facebook login.
 */
#define CASINO_LOG
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Poker.Auth.Unity {
public class FacebookUpgrade : Behavior {
    private const string Channel = "LOGIN";

	public FacebookUpgrade() : base()
	{
		return;
	}
	
    public void OnPress(bool isDown) {
        if (!this.PressInsideSelf(isDown)) {
            return;
        }
        if (CasinoApp.instance.user == null) {
            Singleton<Log>.instance.Error("FacebookUpgrade.PressInsideSelf encountered invalid user instance, aborting");
            return;
        }
        // With no user there is no logout event to wait on, so the press is abandoned after
        // logging an error.
        CasinoApp.instance.user.logout += new Wellezo.Casino.Auth.LogoutHandler(this.LogoutHandler);
        CasinoApp.instance.user.LogOut(Wellezo.Casino.Auth.User.LogoutReason.UserRequested);
    }

    private void LogoutHandler(Wellezo.Casino.Auth.User user, Wellezo.Casino.Auth.User.LogoutReason reason) {
        user.logout -= new Wellezo.Casino.Auth.LogoutHandler(this.LogoutHandler);
        Singleton<PokerRouter>.instance.BeginAuthFlow(AuthFlowTracker.AuthFlowSource.Lobby);
        // The Facebook login runs one frame later rather than inside the logout callback.
        CasinoUtility.InvokeOnNextFrame(this, () => {
            Singleton<PokerRouter>.instance.LoginFacebookUser();
        });
    }
}
}
