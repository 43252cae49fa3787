/*
 * Handles the reset-password button for a secure guest. It reads the two input fields, rejects
 * empty or placeholder entries, runs the shared validation, then sends an update request with the
 * stored email, the old password and the new one. toggleObjects is toggled once when the request
 * starts and again on failure, so the two calls pair up around the network wait. On success the
 * stored credentials are deleted and the guest logs in again with the new password; on any
 * rejection the inputs are cleared.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Auth.Unity
{
    public class SecureGuestPasswordResetButton : Behavior
    {
        public UIInput passwordInput;
        public UIInput confirmInput;
        public ToggleObjects toggleObjects;

        private string passwordDefaultText;
        private string confirmDefaultText;


        public void ResetPassword()
        {
            string password = passwordInput.value;
            string confirmPassword = confirmInput.value;

            // The Equals checks catch fields that still show their localized placeholder text,
            // which would otherwise be taken as a password.
            if (string.IsNullOrEmpty(password)                                   ||
                password.Equals("resetPassword.newPassword".ZLocalize())         ||
                string.IsNullOrEmpty(confirmPassword)                            ||
                confirmPassword.Equals("resetPassword.confirmPassword".ZLocalize()))
            {
                PopupFactory.instance.CreateOneButtonPopup(
                "secureGuestError.popupTitle".ZLocalize(),
                "secureGuestError.completeFields".ZLocalize());

                WipeTextFields();
                return;
            }

            // On failure, ValidatePasswordWithDialog has already shown its own popup, so this
            // method only clears the fields.
            SecureGuestPasswordHelper.PasswordStatus passStatus = SecureGuestPasswordHelperUI.ValidatePasswordWithDialog(password, confirmPassword);

            if (passStatus != SecureGuestPasswordHelper.PasswordStatus.OK)
            {
                WipeTextFields();
                return;
            }

            // -- Attempt to update password -- \\
            if (null != toggleObjects)
            {
                toggleObjects.Toggle();
            }

            // Create and send request
            SecureGuestUser user = Casino.CasinoApp.instance.user as SecureGuestUser;
            // The user's email and current stored password are sent along with the new password.
            SecureGuestUpdatePasswordRequest request =
                new SecureGuestUpdatePasswordRequest(user.email, user.password, password);
            request.Send(ValidateUpdatePasswordResponse, HandleUpdatePasswordRequestSuccess, HandleUpdatePasswordRequestFailure);
        }

        /// <summary>
        /// A response counts as success only when it succeeded and carries data; any other response
        /// goes to HandleUpdatePasswordRequestFailure.
        /// </summary>
        private bool ValidateUpdatePasswordResponse(EPResponse response)
        {
            return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        private void HandleUpdatePasswordRequestFailure(EPResponse response)
        {
            // Used only when the server's result dictionary has no error string.
            string errorMsg = "secureGuestError.unknownResetError".ZLocalize();
            PopupFactory.instance.CreateOneButtonPopup(
                "secureGuestError.popupTitle".ZLocalize(),
                response.GetResultDictionary().GetString("error", errorMsg));

            // Undoes the toggle made when the request was sent.
            if (null != toggleObjects)
            {
                toggleObjects.Toggle();
            }
            WipeTextFields();
        }

        private void HandleUpdatePasswordRequestSuccess(EPResponse response)
        {
            // Delete the data because the guest password has changed.
            SecureGuestUser.DeleteCredentials();

            SecureGuestUser user = Casino.CasinoApp.instance.user as SecureGuestUser;
            // Reads the new password from the input again; the fields are not wiped on the success
            // path, so it still holds the value that was sent.
            SecureGuestLogin.SetupAndLogInSecuredGuest(user.email, passwordInput.value);
        }

        private void WipeTextFields()
        {
            passwordInput.value = string.Empty;
            confirmInput.value = string.Empty;
        }
    }
}
