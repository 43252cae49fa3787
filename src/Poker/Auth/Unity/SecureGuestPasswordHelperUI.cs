/*
 * Runs the shared password check and, when it fails, shows a one-button error popup with a
 * localized message that matches the failure. SecureGuestPasswordHelper.ValidatePassword decides
 * the status. The same status also picks a stat name, which SecureGuestCreate turns into the
 * popup's loaded callback. The caller gets the status back and decides what to do next.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino;

namespace Wellezo.Poker.Auth.Unity
{
    public static class SecureGuestPasswordHelperUI
    {
        /// <summary>
        /// This will validate the password and the match along with the length of the passwords. If there is an
        /// invalid validation case, it will popup a dialog box with a specific message and an Okay OneButton.
        /// </summary>
        /// <param name="password">The user specified password.</param>
        /// <param name="confirmationPassword">The user specified comparison for the password.</param>
        /// <returns>The password status corresponding to the check results.</returns>
        public static SecureGuestPasswordHelper.PasswordStatus ValidatePasswordWithDialog(string password, string confirmationPassword)
        {
            SecureGuestPasswordHelper.PasswordStatus passwordStatus = SecureGuestPasswordHelper.ValidatePassword(password, confirmationPassword);
            // The callback is built for every status, OK included, but it is only handed to a
            // popup in the failure cases.
            PopupFactory.PopupLoadedHandler delegateCreatePopupCallback =
                SecureGuestCreate.CreatePopupCallbackForError(SecureGuestPasswordHelper.GetStatNameForPasswordStatus(passwordStatus));
            
            // The failure cases differ only in their message key; the title, the left button and
            // the callback are the same. A status not listed here shows no popup.
            switch (passwordStatus)
            {
                case SecureGuestPasswordHelper.PasswordStatus.FAILED_LENGTH:
                    PopupFactory.instance.CreateOneButtonPopup(
                        "secureGuestError.popupTitle".ZLocalize(),
                        "secureGuestError.wrongLength".ZLocalize(),
                        PopupFactory.instance.LeftButtonDefault,
                        delegateCreatePopupCallback);
                    break;

                case SecureGuestPasswordHelper.PasswordStatus.FAILED_COMPARISON:
                    PopupFactory.instance.CreateOneButtonPopup(
                    "secureGuestError.popupTitle".ZLocalize(),
                    "secureGuestError.passwordMatch".ZLocalize(),
                    PopupFactory.instance.LeftButtonDefault,
                    delegateCreatePopupCallback);
                    break;

                case SecureGuestPasswordHelper.PasswordStatus.FAILED_CHARACTER_CHECK:
                    PopupFactory.instance.CreateOneButtonPopup(
                    "secureGuestError.popupTitle".ZLocalize(),
                    "secureGuestError.invalidCharacters".ZLocalize(),
                    PopupFactory.instance.LeftButtonDefault,
                    delegateCreatePopupCallback);
                    break;

                case SecureGuestPasswordHelper.PasswordStatus.OK:
                    // Do nothing here, this is for readability.
                    break;
            }

            // The status is returned whether or not a popup was shown, so the caller can stop on
            // any value other than OK.
            return passwordStatus;
        }
        
    }
}
