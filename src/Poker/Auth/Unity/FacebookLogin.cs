using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Poker.Auth.Unity {
/// <summary>
/// The login screen's Facebook entry: records the click in the auth flow and hands the login to
/// the router, which sets up the Facebook user and signs it in.
/// </summary>
public class FacebookLogin : Behavior {

	public FacebookLogin() : base()
	{
		return;
	}

    public void StartLogin() {
        AuthFlowTracker.instance.OnAuthButtonClick(ztrackPhylumLogin, ztrackGenusFacebook);
        Singleton<PokerRouter>.instance.LoginFacebookUser();
    }

    private const string ztrackPhylumLogin = "login";
    private const string ztrackGenusFacebook = "facebook";
}
}
