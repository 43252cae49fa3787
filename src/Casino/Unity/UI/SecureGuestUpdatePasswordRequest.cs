using System.Collections.Generic;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Replaces the password of a secure guest account; the current password proves the account.
    /// A refused change answers with a message in res.error.
    /// </summary>
    public class SecureGuestUpdatePasswordRequest : EPRequest
    {
        public const string Command = "SECURE_GUEST_UPDATE_PASSWORD";
        public const string EmailKey = "email";
        public const string OldPasswordKey = "old_password";
        public const string NewPasswordKey = "new_password";

        public SecureGuestUpdatePasswordRequest(string email, string oldPassword, string newPassword)
            : base(Command)
        {
            var postData = new Dictionary<string, object>();
            postData[EmailKey] = email;
            postData[OldPasswordKey] = oldPassword;
            postData[NewPasswordKey] = newPassword;
            AddParameter(PostDataKey, postData);
        }
    }
}
