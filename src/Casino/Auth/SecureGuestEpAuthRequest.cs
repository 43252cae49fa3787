using System.Collections.Generic;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Logs a secure guest in with its email and password. Both go in the POST body, never in the
    /// query string.
    /// </summary>
    public class SecureGuestEpAuthRequest : EPRequest
    {
        public const string Command = "SECURE_GUEST_LOGIN";
        public const string EmailKey = "email";
        public const string PasswordKey = "password";

        public SecureGuestEpAuthRequest(string email, string password)
            : base(Command)
        {
            var postData = new Dictionary<string, object>();
            postData[EmailKey] = email;
            postData[PasswordKey] = password;
            postData["trackEP_" + Command] = Singleton<Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker>.instance.GetRequestTrackingDictionaryAsJsonString(null);
            AddParameter(PostDataKey, postData);
        }
    }
}
