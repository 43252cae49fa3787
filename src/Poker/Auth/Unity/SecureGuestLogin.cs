/*
 * Logs secure guest users in by email and password, prefills the email from cached data, and
 * offers a reset-password popup that sends a restore request. Its static helpers are also used by
 * SecureGuestCreate and SecureGuestDispatch: they log out any current user with the Upgrade
 * reason, create a SecureGuestUser, set its credentials and call LogIn. Two sets of handlers track
 * the current user: static loginCompleted and loginFailed handlers, and an instance LoginFailed
 * that restores the toggled objects. Both sets move on userChanged and are removed in OnDestroy.
 * When the completed login's data has needsPasswordReset set, the password reset screen opens.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Auth.Unity {

public class SecureGuestLogin : Behavior {
	
	public UIInput emailInput;
	
	public UIInput passwordInput;
	
	/// <summary>
	/// Toggled off after a login is submitted if active, and back on by LoginFailed if inactive.
	/// </summary>
	[RequireField]
	[SerializeField]
	private ToggleObjects toggleObjects;
	
	public SecureGuestLogin() : base()
	{
		return;
	}

    private void Start() {
        // Removing before adding keeps a single userChanged handler.
        CasinoApp.instance.userChanged -= HandleUserChanged;
        CasinoApp.instance.userChanged += HandleUserChanged;

        // Only the email is shown; the password read from the cache is not used here.
        if (SecureGuestUser.HasEmailKey()) {
            string email = string.Empty;
            string password = string.Empty;
            SecureGuestUser.GetCachedCredentials(out email, out password);
            emailInput.value = email;
        }
    }

    private void OnDestroy() {
        // Removes both the static handlers and the instance LoginFailed from the current user.
        CasinoApp.instance.userChanged -= HandleUserChanged;
        UnsubscribeUserEvents( CasinoApp.instance.user );
        if (CasinoApp.instance.user != null) {
            CasinoApp.instance.user.loginFailed -= LoginFailed;
        }
    }

    /// <summary>
    /// Any existing user is logged out with the Upgrade reason before a new SecureGuestUser
    /// replaces it; with no user the setup starts directly.
    /// </summary>
    public static void LoginSecureGuestWithCredentials(string email, string password) {
        if (CasinoApp.instance.user != null) {
            CasinoApp.instance.user.LogOut(User.LogoutReason.Upgrade);
        }
        SetupAndLogInSecuredGuest(email, password);
    }

    public void LoginSecureGuest() {
        LoginSecureGuestWithCredentials(emailInput.value, passwordInput.value);

        // The toggle happens after the login call has been made.
        if (toggleObjects.IsActivated()) {
            toggleObjects.Toggle();
        }
    }

    public void GoToLoginScreen() {
        GoToSecureGuestLoginScreen();
    }

    private void OpenResetPasswordPopup() {

        var email = emailInput.value;
        // Prefills the reset popup with the typed email only when it is non-empty and not the
        // localized placeholder; otherwise the popup starts blank.
        var showEmailDefaultText = !string.IsNullOrEmpty(email) && !email.Equals(SecureGuestLocalizationKeys.SecureLoginEmailKey.ZLocalize());

        // Fire tracking - Show
        AuthFlowTracker.instance.OnAuthScreenView( ztrackPhylumReset, null );

        Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonTextInputPopup(SecureGuestLocalizationKeys.ResetPasswordTitleKey.ZLocalize(), 
                SecureGuestLocalizationKeys.ResetPasswordMessageKey.ZLocalize(),
                SecureGuestLocalizationKeys.ResetPasswordButtonKey.ZLocalize(),
                SecureGuestLocalizationKeys.ResetPasswordPlaceHolderKey.ZLocalize(),
                showEmailDefaultText ? email : string.Empty,
                UIInput.InputType.Standard,
                UIInput.KeyboardType.EmailAddress,
                popupObj =>
        {
            var popup = popupObj.GetComponent<OneButtonTextInputPopup>();
            popup.dismissed += (sender, args) =>
            {
                // A button index of -1 is tracked as a close with no request; any other index is
                // tracked as OK and submits the text.
                if ( args.buttonClicked == -1 ) {
                    // Fire tracking - Close
                    AuthFlowTracker.instance.OnAuthButtonClick( ztrackPhylumClose, ztrackPhylumReset );
                }
                else {
                    // Fire tracking - Ok
                    AuthFlowTracker.instance.OnAuthButtonClick( ztrackPhylumOk, ztrackPhylumReset );
                    
                    var text = args.text;
                    // Empty input or the untouched placeholder shows an error popup whose
                    // dismissal reopens this reset popup, repeating until valid text is sent or
                    // the popup is closed.
                    if (!string.IsNullOrEmpty(text) && !text.Equals(SecureGuestLocalizationKeys.ResetPasswordPlaceHolderKey.ZLocalize())) {
                        var restoreRequest = new SecureGuestRestoreRequest(text);
                        restoreRequest.Send(ValidatePasswordRestoreResponse, HandlePasswordRestoreRequestSuccess, HandlePasswordRestoreRequestFailure);
                        // Cached credentials are deleted right after the request is sent, before
                        // its response arrives, whatever the outcome.
                        SecureGuestUser.DeleteCredentials();
                    }
                    else {
                        Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(SecureGuestLocalizationKeys.ErrorPopupTitleKey.ZLocalize(), 
                                                                                                            SecureGuestLocalizationKeys.ResetPasswordEmptyKey.ZLocalize(),
                                                                                                            Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault,
                                                                                                            errorPopupObj =>
                                                                                                            {
                                                                                                                var controller = errorPopupObj.GetComponent<OneButtonPopup>();
                                                                                                                controller.dismissed += (errorSender, errorArgs) =>
                                                                                                                {
                                                                                                                    OpenResetPasswordPopup();
                                                                                                                };
                                                                                                            });
                    }
                }
            };
        });
    }

    /// <summary>
    /// Order matters: SetupUserInstance replaces CasinoApp.instance.user, the router is told the
    /// login was user-initiated, and credentials must be set before LogIn.
    /// </summary>
    public static void SetupAndLogInSecuredGuest(string email, string password) {
        CasinoApp.instance.SetupUserInstance<SecureGuestUser>();

        var secureGuestUser = (CasinoApp.instance.user as SecureGuestUser);
        Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
        secureGuestUser.SetLoginCredentials(email, password);
        secureGuestUser.LogIn();
    }

    /// <summary>
    /// Detaches both static handlers from the user, so they run once per login, then opens the
    /// reset screen if the user's PokerUserData has needsPasswordReset set.
    /// </summary>
    private static void OnLoginCompleted(Wellezo.Casino.Auth.User user) {
        UnsubscribeUserEvents(user);

        var userData = user.userData as PokerUserData;
        if (userData.needsPasswordReset) {
            Wellezo.Casino.Unity.BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync("SecureGuestPasswordResetScreen", false);
        }
    }

    /// <summary>
    /// Only detaches the static handlers; restoring the UI is left to the instance LoginFailed.
    /// </summary>
    private static void OnLoginFailed(Wellezo.Casino.Auth.User user, int errorCode, CheckableDictionary payload) {
        UnsubscribeUserEvents(user);
    }

    public static void GoToSecureGuestLoginScreen() {
        Wellezo.Casino.Unity.BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync("SecureGuestLoginScreen", false);
    }

    /// <summary>
    /// A restore response counts as a success only if EPResponse's check passes; otherwise the
    /// failure handler runs.
    /// </summary>
    private bool ValidatePasswordRestoreResponse(EPResponse response) {
        return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
    }

    /// <summary>
    /// Shows the reset-failure popup without a load callback, so no tracking is attached.
    /// </summary>
    private void HandlePasswordRestoreRequestFailure(EPResponse response) {
        Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(SecureGuestLocalizationKeys.ErrorPopupTitleKey.ZLocalize(), SecureGuestLocalizationKeys.ResetPasswordFailureKey.ZLocalize());
    }

    /// <summary>
    /// A successful restore request opens the password retrieval screen.
    /// </summary>
    private void HandlePasswordRestoreRequestSuccess(EPResponse response) {
        BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync("SecureGuestPasswordRetrievalScreen", false);
    }

    /// <summary>
    /// Detaches the static handlers and re-activates the objects hidden by LoginSecureGuest.
    /// </summary>
    private void LoginFailed(Wellezo.Casino.Auth.User user, int errorCode, CheckableDictionary payload) {
        UnsubscribeUserEvents(user);

        if (!toggleObjects.IsActivated()) {
            toggleObjects.Toggle();
        }
    }

    /// <summary>
    /// Moves both the static handlers and the instance LoginFailed from the old user to the new
    /// one; null users on either side are skipped.
    /// </summary>
    private void HandleUserChanged(Wellezo.Casino.Auth.User oldUser, Wellezo.Casino.Auth.User newUser) {
        UnsubscribeUserEvents(oldUser);
        SubscribeUserEvents(newUser);
        if (oldUser != null) {
            oldUser.loginFailed -= LoginFailed;
        }
        if (newUser != null) {
            newUser.loginFailed += LoginFailed;
        }
    }

    private static void SubscribeUserEvents(Wellezo.Casino.Auth.User user) {
        if (user == null) {
            return;
        }

        user.loginCompleted += OnLoginCompleted;
        user.loginFailed += OnLoginFailed;
    }

    private static void UnsubscribeUserEvents(Wellezo.Casino.Auth.User user) {
        if (user == null) {
            return;
        }

        user.loginCompleted -= OnLoginCompleted;
        user.loginFailed -= OnLoginFailed;
    }

    /// <summary>
    /// The reset phylum also serves as the genus for the reset popup's close and OK clicks.
    /// </summary>
    private const string ztrackPhylumReset = "reset";
    private const string ztrackPhylumClose = "close";
    private const string ztrackPhylumOk = "ok";
    private const string ztrackGenusReset = "reset";
}
}
