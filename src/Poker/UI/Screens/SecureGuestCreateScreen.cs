/*
 * Declares the secure guest account creation screen and reports a "create" view to the auth flow
 * tracker on Start.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.UI.Screens
{
[ScreenName(ScreenName)]
public class SecureGuestCreateScreen : CasinoScreen
{
	 public const string ScreenName = "SecureGuestCreateScreen";

	 public void Start()
	 {
	    Singleton<AuthFlowTracker>.instance.OnAuthScreenView("create", null);
	 }
}
}
