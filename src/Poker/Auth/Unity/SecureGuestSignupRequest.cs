using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Auth.Unity
{
    /// <summary>
    /// Creates a secure guest account. Email and passwords go in the POST body, with whether this
    /// device has played as an unsecured guest. A refused signup answers with a negative sub-code
    /// in res.errcode.
    /// </summary>
    public class SecureGuestSignupRequest : EPRequest
    {
        public const string Command = "SECURE_GUEST_SIGNUP";
        public const string EmailKey = "email";
        public const string PasswordKey = "password";
        public const string ConfirmPasswordKey = "confirm";
        public const string PlayedAsGuestKey = "played_as_guest";

        public const int DeviceExistsErrorCode = -13;
        public const int EmailExistsErrorCode = -5;
        public const int InvalidEmailErrorCode = -3;
        public const int PasswordLengthErrorCode = -2;

        public SecureGuestSignupRequest(string email, string password, string confirmedPassword, bool playedAsUnsecureGuest)
            : base(Command)
        {
            var postData = new Dictionary<string, object>();
            postData[EmailKey] = email;
            postData[PasswordKey] = password;
            postData[ConfirmPasswordKey] = confirmedPassword;
            // Sent as 0 or 1, like the other flags of the EP requests.
            postData[PlayedAsGuestKey] = playedAsUnsecureGuest ? 1 : 0;
            postData["trackEP_" + Command] = Singleton<Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker>.instance.GetRequestTrackingDictionaryAsJsonString(null);
            AddParameter(PostDataKey, postData);
        }

        /// <summary>
        /// The name under which the auth flow tracking reports a refused signup.
        /// </summary>
        public static string GetStatNameForErrorCode(int errorCode)
        {
            switch (errorCode)
            {
                case DeviceExistsErrorCode:
                    return "device_exists";
                case EmailExistsErrorCode:
                    return "email_exists";
                case InvalidEmailErrorCode:
                    return "invalid_email";
                case PasswordLengthErrorCode:
                    return "password_length";
                default:
                    return "unknown_" + errorCode;
            }
        }
    }
}
