/*
 * Pressing inside this control dismisses the linked popup if there is one, records a
 * "settings"/"logout" click counter tagged with the user's type, starts an auth flow sourced as
 * sign-out, and logs the current user out as user-requested.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.Auth.Unity {
public class LogoutButton : Behavior {
	
	public LogoutButton() : base()
	{
		return;
	}
	
	/// <summary>
	/// May be left null; the dismiss step is skipped then.
	/// </summary>
	public Popup popup;

	private void OnPress(bool isDown) {
        if (!this.PressInsideSelf(isDown)) {
            return;
        }

        if (this.popup != null) {
            this.popup.Dismiss();
        }

        Singleton<ZTrackPhpWrapper>.instance.AppendCounterSample("player", null,
            "settings", "logout",
            CasinoApp.instance.user.GetUserTypeForZTrack(), null, "click", null,
            ZTrackPhpWrapper.DefaultTimestamp, 10);

        Singleton<PokerRouter>.instance.BeginAuthFlow(Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker.AuthFlowSource.Signout);
        CasinoApp.instance.user.LogOut(Wellezo.Casino.Auth.User.LogoutReason.UserRequested);
    }
}
}
