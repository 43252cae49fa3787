/*
 * Localization key constants shared by the secure guest screens, covering the error popup title
 * and messages, reset-password modal text, the login email placeholder and update-password result
 * messages. There is no logic here; callers pass these keys to ZLocalize when they build text.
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

namespace Wellezo.Poker.Auth.Unity {
public class SecureGuestLocalizationKeys {
	
	public SecureGuestLocalizationKeys() : base()
	{
		return;
	}
	
	/// <summary>
	/// Same string as ErrorPopupTitleKey below; SecureGuestLogin uses the latter.
	/// </summary>
	public const string ErrorTitleKey = "secureGuestError.popupTitle";
	public const string ErrorEmptyFieldKey = "secureGuestError.completeFields";
	public const string ErrorPasswordMatchKey = "secureGuestError.passwordMatch";
	public const string ErrorPasswordLengthKey = "secureGuestError.wrongLength";
	public const string ErrorPasswordCharactersKey = "secureGuestError.invalidCharacters";
	
	/// <summary>
	/// These differ from SecureGuestCreate's own password placeholder keys, so the two sets are not
	/// interchangeable.
	/// </summary>
	public const string PasswordDefaultTextKey = "resetPassword.newPassword";
	public const string ConfirmDefaultTextKey = "resetPassword.confirmPassword";
	
	public const string ResetPasswordTitleKey = "resetPasswordModal.title";
	public const string ResetPasswordMessageKey = "resetPasswordModal.message";
	public const string ResetPasswordButtonKey = "resetPasswordModal.buttonText";
	/// <summary>
	/// SecureGuestLogin treats reset input equal to this key's localized text as empty.
	/// </summary>
	public const string ResetPasswordPlaceHolderKey = "resetPasswordModal.placeholder";
	public const string ResetPasswordEmptyKey = "resetPasswordModal.emptyInput";
	public const string ResetPasswordFailureKey = "resetPasswordModal.resetFailure";
	
	/// <summary>
	/// SecureGuestLogin compares the email input with this key's localized text to decide whether
	/// to prefill the reset popup.
	/// </summary>
	public const string SecureLoginEmailKey = "secureLogin.email";
	
	public const string ErrorPopupTitleKey = "secureGuestError.popupTitle";
	
	// Response for updatepassword
	public const string UpdateSuccessTitle = "updatePassword.success.title";
	/// <summary>
	/// Each failure key names one specific update-password outcome, with UnknownError for anything
	/// else.
	/// </summary>
	public const string UpdateFailedTitle = "updatePassword.fail.title";
	public const string EmailNotFound = "updatePassword.fail.emailNotFound";
	public const string NewPasswordIsInvalid = "updatePassword.fail.badNewPassword";
	public const string NoOldPassword = "updatePassword.fail.noOldPassword";
	public const string BadOldPassword = "updatePassword.fail.badOldPassword";
	public const string SamePassword = "updatePassword.fail.samePassword";
	public const string InactiveAccount = "updatePassword.fail.inactiveAccount";
	public const string UnknownError = "updatePassword.fail.unknown";
}
}
