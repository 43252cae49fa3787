/*
 * Creates a secure guest account from email, password and confirmation inputs, then logs in as
 * that account. Empty or placeholder values stop with an error popup, and a failed password check
 * wipes the fields; otherwise the objects are toggled and a signup request is sent. On success the
 * current user is logged out with the Upgrade reason and the new credentials are logged in through
 * SecureGuestLogin. On failure the fields are wiped, an error popup is chosen from the server's
 * sub-error code, and the objects are toggled back. Each error popup gets a callback that tracks
 * its view and its OK and close clicks.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Poker.Auth.Unity {

public class SecureGuestCreate : Behavior {
	
	public UIInput emailInput;
	
	public UIInput passwordInput;
	
	public UIInput confirmPasswordInput;
	
	/// <summary>
	/// Toggled once when the request is sent and once more in OnSignupFailure; these toggles are
	/// not guarded by IsActivated, so the two calls must stay paired.
	/// </summary>
	[RequireField]
	[SerializeField]
	private ToggleObjects toggleObjects;
	
	public SecureGuestCreate() : base()
	{
		return;
	}

    public void CreateSecureGuest() {
        var email = emailInput.value;
        var password = passwordInput.value;
        var confirmedPassword = confirmPasswordInput.value;

        // A field whose value equals its localized default text counts as empty, so an untouched
        // placeholder is rejected the same as a blank field, and the popup is tracked as
        // "emptyField".
        if (string.IsNullOrEmpty(email) || email.Equals(EmailDefaultTextKey.ZLocalize()) || 
            string.IsNullOrEmpty(password) || password.Equals(PasswordDefaultTextKey.ZLocalize()) || 
            string.IsNullOrEmpty(confirmedPassword) || confirmedPassword.Equals(ConfirmDefaultTextKey.ZLocalize())) {

            Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(ErrorTitleKey.ZLocalize(), ErrorEmptyFieldKey.ZLocalize(), Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault, CreatePopupCallbackForError(EmptyFieldError));
            return;
        }

        // For any status other than Success all three fields are wiped and no request is sent.
        SecureGuestPasswordHelper.PasswordStatus status = SecureGuestPasswordHelperUI.ValidatePasswordWithDialog(password, confirmedPassword);
        
        if (status != SecureGuestPasswordHelper.PasswordStatus.Success) 
        {
            WipeTextFields();
            return;
        }

        toggleObjects.Toggle();

        // The last argument reads the local flag "PlayedAsUnsecureGuest", which is false when it
        // has never been stored.
        var secureGuestSignupRequest = new SecureGuestSignupRequest( email, password, confirmedPassword, LocalStorage.instance.GetBool("PlayedAsUnsecureGuest", false) );
        // Send is given a response validator, a success handler and a failure handler.
        secureGuestSignupRequest.Send(ValidateSignupResponse, HandleSignupRequstSuccess, HandleSignupRequestFailure);
    }

    /// <summary>
    /// Static so other components, such as SecureGuestDispatch, can open the screen without an
    /// instance.
    /// </summary>
    public static void GoToSecureGuestCreateScreen() {        
        BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync("SecureGuestCreateScreen", false);
    }

    private bool ValidateSignupResponse(EPResponse response) {
        return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
    }

    private void HandleSignupRequestFailure(EPResponse response) {
        OnSignupFailure(response.errorCode, response.payload);
    }

    /// <summary>
    /// The inputs are read again here; the success path never wipes them, so they still hold the
    /// submitted values unless edited meanwhile.
    /// </summary>
    private void HandleSignupRequstSuccess(EPResponse response) {
        if (CasinoApp.instance.user != null) {
            CasinoApp.instance.user.LogOut(User.LogoutReason.Upgrade);
        }

        SecureGuestLogin.SetupAndLogInSecuredGuest(emailInput.value, passwordInput.value);
    }

    private void OnSignupFailure(int errorCode, CheckableDictionary responseData) {
        WipeTextFields();

        // subError stays 0 when there is no payload, and 0 falls to the unknown-error popup;
        // otherwise it comes from payload["res"]["errcode"], also defaulting to 0.
        int subError = 0;
        if (responseData != null) {
            CheckableDictionary resultData = responseData.GetDictionaryCheckable<CheckableDictionary>(ResultDictionaryKey);
            subError = resultData.GetInt(ErrorCodeKey, 0);
        }

        // Sub-errors map to messages: device exists, -5 email exists, -3 invalid email, -2
        // password length, and any other code is unknown. Each popup's tracking uses the stat name
        // for that code.
        switch(subError) {
            case SecureGuestSignupRequest.DeviceExistsErrorCode:
                Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(ErrorTitleKey.ZLocalize(), ErrorDeviceExistsKey.ZLocalize(), Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault, CreatePopupCallbackForErrorCode(subError));
                break;
            case -5:
                Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(ErrorTitleKey.ZLocalize(), ErrorEmailExistsKey.ZLocalize(), Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault, CreatePopupCallbackForErrorCode(subError));
                break;
            case -3:
                Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(ErrorTitleKey.ZLocalize(), ErrorEmailInvalidKey.ZLocalize(), Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault, CreatePopupCallbackForErrorCode(subError));
                break;    
            case -2:
                Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(ErrorTitleKey.ZLocalize(), ErrorPasswordLengthKey.ZLocalize(), Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault, CreatePopupCallbackForErrorCode(subError));
                break;
            default:
                Wellezo.Casino.Singleton<PopupFactory>.instance.CreateOneButtonPopup(ErrorTitleKey.ZLocalize(), ErrorUnknownKey.ZLocalize(), Wellezo.Casino.Singleton<PopupFactory>.instance.LeftButtonDefault, CreatePopupCallbackForErrorCode(subError));
                break;
        }
        
        // Undoes the toggle made in CreateSecureGuest once the error popup is up.
        toggleObjects.Toggle();
    }

    private static PopupFactory.PopupLoadedHandler CreatePopupCallbackForErrorCode(int errorCode) {
        string errorName = SecureGuestSignupRequest.GetStatNameForErrorCode(errorCode);
        return CreatePopupCallbackForError( errorName );
    }
    
    /// <summary>
    /// The returned handler runs when the popup is loaded; it records the error view under the
    /// given name and attaches OK and close click tracking to that popup's OneButtonPopup.
    /// </summary>
    public static PopupFactory.PopupLoadedHandler CreatePopupCallbackForError(string error) {
        return delegate(UnityEngine.GameObject popup) 
        {
            AuthFlowTracker.instance.OnAuthScreenView( ZtrackPhylumError, error );   
        
            var popupController = popup.GetComponent<OneButtonPopup>();
            popupController.buttonClicked += delegate
            {
                    AuthFlowTracker.instance.OnAuthButtonClick( ZtrackPhylumOk, ZtrackGenusError );           
                    return;
            };
            popupController.cancelClicked += delegate
            {
                AuthFlowTracker.instance.OnAuthButtonClick( ZtrackPhylumClose, ZtrackGenusError );
                return;
            }; 
        };
    }

    // Clear input
    private void WipeTextFields() {
        WipeEmailField();
        WipePasswordFields();
    }

    private void WipeEmailField() {
        emailInput.value = string.Empty;
    }

    private void WipePasswordFields() {
        passwordInput.value = string.Empty;
        confirmPasswordInput.value = string.Empty;
    }

    /// <summary>
    /// Deselects all three inputs.
    /// </summary>
    private void CloseKeyboard() {
        emailInput.isSelected = false;
        passwordInput.isSelected = false;
        confirmPasswordInput.isSelected = false;
    }

    /// <summary>
    /// Keys into the failure payload: the "res" dictionary holds the "errcode" sub-error.
    /// </summary>
    private const string ErrorCodeKey = "errcode";
    private const string ResultDictionaryKey = "res";

    /// <summary>
    /// Same strings as the error keys in SecureGuestLocalizationKeys.
    /// </summary>
    private const string ErrorEmptyFieldKey = "secureGuestError.completeFields";
    private const string ErrorPasswordMatchKey = "secureGuestError.passwordMatch";
    private const string ErrorPasswordLengthKey = "secureGuestError.wrongLength";
    private const string ErrorPasswordCharactersKey = "secureGuestError.invalidCharacters";

    /// <summary>
    /// Placeholder keys whose localized text is compared with the input values to detect untouched
    /// fields.
    /// </summary>
    private const string EmailDefaultTextKey = "createGuestAccount.email";
    private const string PasswordDefaultTextKey = "createGuestAccount.password";
    private const string ConfirmDefaultTextKey = "createGuestAccount.confirm";

    private const string ErrorTitleKey = "secureGuestError.popupTitle";
    private const string ErrorDeviceExistsKey = "secureGuestError.deviceExists";
    private const string ErrorEmailExistsKey = "secureGuestError.emailExists";
    private const string ErrorEmailInvalidKey = "secureGuestError.invalidEmail";
    private const string ErrorUnknownKey = "secureGuestError.unknownCreationError";

    /// <summary>
    /// Tracking names; the OK and close clicks on error popups use "error" as the genus.
    /// </summary>
    private const string ZtrackPhylumError = "error";
    private const string ZtrackPhylumOk = "ok";
    private const string ZtrackPhylumClose = "close";
    private const string ZtrackGenusError = "error";

    private const string EmptyFieldError = "emptyField";
}
}
