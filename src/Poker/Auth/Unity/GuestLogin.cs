/*
 * Starts a guest login on click, first asking Android for GET_ACCOUNTS permission when a remote
 * lever enables that, and restores the button state if the login fails. Start subscribes to
 * CasinoApp's userChanged, and each change moves the loginFailed subscription from the old user to
 * the new one; OnDestroy removes both. A click flows through tracking, an optional permission
 * request, and its result callback, and every branch ends in BeginGuestLogin.
 */
using UnityEngine;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Poker.Auth.Unity {
public class GuestLogin : Behavior {
	
	/// <summary>
	/// Toggled off when the button is clicked and back on by OnLoginFailed; the IsActivated checks
	/// make each side a no-op if the objects are already in that state.
	/// </summary>
	[RequireField]
	[SerializeField]
	private ToggleObjects toggleObjects;
	
	public GuestLogin() : base()
	{
		return;
	}


    private void Start() {
        // Removing before adding leaves exactly one handler even if Start runs on an already
        // subscribed instance.
        CasinoApp.instance.userChanged -= HandleUserChanged;
        CasinoApp.instance.userChanged += HandleUserChanged;
    }

    private void OnDestroy() {
        CasinoApp.instance.userChanged -= HandleUserChanged;
        // Also detaches loginFailed from the current user so it no longer calls back into this
        // destroyed component.
        UnsubscribeUserEvents( CasinoApp.instance.user );
    }

    private void OnClick() {
        AuthFlowTracker.instance.OnAuthButtonClick(ztrackPhylumLogin, ztrackGenusGuest);

        if (toggleObjects.IsActivated()) {
            toggleObjects.Toggle();
        }

        // The lever defaults to false, so when it is missing the login starts at once with no
        // permission prompt.
        if (CasinoApp.instance.levers.Get(GuestPersistence, false)) {
            RequestGetAccountsPermission();
        }
        else {
            BeginGuestLogin();
        }
    }

    //Ask for GET_ACCOUNTS permission on Android.
    private void RequestGetAccountsPermission() {
        // A second lever chooses between a request with a localized rationale dialog and a plain
        // request; both report to OnRequestPermissionResult.
        if (CasinoApp.instance.levers.Get(ShowGuestPersistenceDialog, false)) {
            AndroidPermissionManager.instance.TryRequestPermissionWithRationale(AndroidPermissionManager.AndroidPermission.GET_ACCOUNTS,
            OnRequestPermissionResult, AndroidPermissionsTitle.ZLocalize(), AndroidPermissionsBody.ZLocalize(), AndroidPermissionsButton.ZLocalize());
        }
        else {
            AndroidPermissionManager.instance.TryRequestPermission(AndroidPermissionManager.AndroidPermission.GET_ACCOUNTS,
            OnRequestPermissionResult);
        }
    }

    /// <summary>
    /// Login continues whether permission was granted or denied; only a grant sets the unique
    /// device ID, and the answer is tracked as "opt_in" or "opt_out".
    /// </summary>
    private void OnRequestPermissionResult(bool granted) {
        if (granted) {
            var device = DeviceInfo.currentDevice as AndroidDevice;
            device.SetUniqueDeviceID();
        }
        var zclass = granted ? "opt_in" : "opt_out";
        TrackPermissionResult(zclass);
        BeginGuestLogin();
    }

    private void TrackPermissionResult(string zclass) {        
        string userID = null;
        // userID stays null when there is no Google Play user, and that null is sent as the
        // milestone.
        if (GooglePlayUser.instance != null) {
           userID = GooglePlayUser.instance.UserID;
        }

        new ZTrackReport().CounterStrict(AndroidPermissionZTrackCounter)
            .KingdomStrict(AndroidPermissionZTrackKingdom)
            .PhylumStrict(AndroidPermissionZTrackPhylum)
            .ClassStrict(zclass)
            .ValueStrict(UserData.anonymousId)
            .Milestone(userID)
            .Report();
    }

    /// <summary>
    /// Order matters: the GuestUser instance must exist before LogIn is called on
    /// CasinoApp.instance.user, and the router is told the login was user-initiated first.
    /// </summary>
    private void BeginGuestLogin() {
        CasinoApp.instance.SetupUserInstance<GuestUser>();
        Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
        CasinoApp.instance.user.LogIn();
    }

    /// <summary>
    /// Detaches itself from the failed user and re-activates the toggled objects hidden by OnClick.
    /// </summary>
    private void OnLoginFailed(Wellezo.Casino.Auth.User user, int errorCode, CheckableDictionary payload) {
        UnsubscribeUserEvents( user );

        if (!toggleObjects.IsActivated()) {
            toggleObjects.Toggle();
        }
    }

    private void HandleUserChanged(Wellezo.Casino.Auth.User oldUser, Wellezo.Casino.Auth.User newUser) {
        UnsubscribeUserEvents(oldUser);
        SubscribeUserEvents(newUser);
    }

    private void SubscribeUserEvents(Wellezo.Casino.Auth.User user) {
        if (user == null) {
            return;
        }

        // Removing first keeps a single handler if the same user is subscribed twice; removing a
        // delegate that is not attached does nothing.
        UnsubscribeUserEvents( user );

        user.loginFailed += OnLoginFailed;
    }
    
    private void UnsubscribeUserEvents(Wellezo.Casino.Auth.User user) {
        if (user == null) {
            return;
        }
        user.loginFailed -= OnLoginFailed;
    }

    private const string ztrackPhylumLogin = "login";
    private const string ztrackGenusGuest = "guest";
    private const string AndroidPermissionZTrackCounter = "login_page";
    private const string AndroidPermissionZTrackKingdom = "guest_permission_prompt";
    private const string AndroidPermissionZTrackPhylum = "response";

    /// <summary>
    /// Lever names read from CasinoApp.instance.levers, both defaulting to false.
    /// </summary>
    private const string GuestPersistence = "UseGuestAccountPersistence";
    private const string ShowGuestPersistenceDialog = "ShowGuestAccountPersistenceDialog";
    /// <summary>
    /// Localization keys for the rationale dialog's title, body and button.
    /// </summary>
    public const string AndroidPermissionsTitle = "googlePlay.getAccounts.title";
    public const string AndroidPermissionsBody = "googlePlay.getAccounts.body";
    public const string AndroidPermissionsButton = "googlePlay.getAccounts.button";
}
}
