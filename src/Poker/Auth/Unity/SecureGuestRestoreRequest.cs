using System.Collections.Generic;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Auth.Unity
{
    /// <summary>
    /// Asks the server to send the password of the secure guest account with this email to that
    /// address.
    /// </summary>
    public class SecureGuestRestoreRequest : EPRequest
    {
        public const string Command = "SECURE_GUEST_RESTORE";
        public const string EmailKey = "email";

        public SecureGuestRestoreRequest(string email)
            : base(Command)
        {
            var postData = new Dictionary<string, object>();
            postData[EmailKey] = email;
            AddParameter(PostDataKey, postData);
        }
    }
}
