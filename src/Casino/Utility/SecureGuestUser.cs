/*
 * A User whose login sends an email and password to an endpoint and checks the answer through
 * Authentication. Only when that check succeeds does it write the pair to LocalStorage, where
 * CanRestore and the next LogIn find it. LogIn takes the credentials given by SetLoginCredentials
 * or falls back to the cached pair, raises login-started, and then either fails at once or sends
 * one request. Both callbacks clear the in-flight state and skip their notifications after
 * Dispose. ClearSavedCredentials removes only the password, so HasEmailKey can stay true while
 * CanRestore becomes false.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// A guest account secured with an email and password. It logs in through EP
    /// SECURE_GUEST_LOGIN; after a successful login the email and password are cached on the
    /// device, so the next start logs in again without the login screen.
    /// </summary>
    public class SecureGuestUser : User
    {
        public const string ZTrackUserType = "secure_guest";

        /// <summary>
        /// These are LocalStorage keys, so renaming them leaves credentials already cached under
        /// the old names unread.
        /// </summary>
        public const string EmailKey = "SecureGuestEmail";
        public const string PasswordKey = "SecureGuestPassword";

        private SecureGuestEpAuthRequest loginRequest;
        private bool disposed;

        public SecureGuestUser() : base()
        {
        }

        public string email { get; private set; }

        public string password { get; private set; }

        public static void StoreCachedCredentials(string email, string password)
        {
            LocalStorage.instance.SetString(EmailKey, email);
            LocalStorage.instance.SetString(PasswordKey, password);
            // Save runs right after the two writes, so the email and password are written out
            // together.
            LocalStorage.instance.Save();
        }

        /// <summary>
        /// Missing values come back as empty strings.
        /// </summary>
        public static void GetCachedCredentials(out string email, out string password)
        {
            email = LocalStorage.instance.GetString(EmailKey, string.Empty);
            password = LocalStorage.instance.GetString(PasswordKey, string.Empty);
        }

        public static bool HasEmailKey()
        {
            // IsInstanceValid is checked first, so this can be asked before LocalStorage is
            // available. Passing null as the default makes a missing key and an empty email both
            // count as absent.
            return LocalStorage.IsInstanceValid() && !string.IsNullOrEmpty(LocalStorage.instance.GetString(EmailKey, null));
        }

        public static bool HasCachedCredentials()
        {
            return HasEmailKey() && !string.IsNullOrEmpty(LocalStorage.instance.GetString(PasswordKey, null));
        }

        /// <summary>
        /// Drops the cached password only; the email stays, so the login screen can offer it again.
        /// </summary>
        public static void DeleteCredentials()
        {
            if (LocalStorage.IsInstanceValid())
            {
                LocalStorage.instance.DeleteKey(PasswordKey);
                LocalStorage.instance.Save();
            }
        }

        public void SetLoginCredentials(string email, string password)
        {
            this.email = email;
            this.password = password;
        }

        /// <summary>
        /// Uses the credentials set by SetLoginCredentials, or else the cached ones (a restored
        /// session). Without either the login fails at once.
        /// </summary>
        public override void LogIn()
        {
            // The in-flight flag is set just before the send and cleared in both callbacks, so a
            // second LogIn during a request is dropped without raising any event.
            if (loginRequestInFlight)
            {
                Singleton<Log>.instance.Warning("SecureGuestUser.LogIn called while a login request is in flight, ignoring");
                return;
            }

            // If either field is empty, both come from the cache, so an email set on its own with
            // no password is replaced by the cached email too.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                string cachedEmail;
                string cachedPassword;
                GetCachedCredentials(out cachedEmail, out cachedPassword);
                SetLoginCredentials(cachedEmail, cachedPassword);
            }

            // Started is raised before the credential check, so with nothing to log in with,
            // listeners see started followed by failed.
            NotifyLoginStarted();

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                Singleton<Log>.instance.Error("SecureGuestUser.LogIn has no email and password to log in with");
                // Error code 0 and a null payload stand for this local failure, since no request
                // was made.
                NotifyLoginFailed(0, null);
                return;
            }

            loginRequestInFlight = true;
            loginRequest = new SecureGuestEpAuthRequest(email, password);
            NotifyEndpointCallStarted();
            // ValidateLoginResponse decides which callback runs. The request is kept in a field so
            // that Dispose can dispose it while it is still pending.
            loginRequest.Send(Authentication.ValidateLoginResponse, HandleLoginSuccess, HandleLoginFailure);
        }

        public override void LogOut(LogoutReason reason)
        {
            NotifyLogout(reason);
            base.LogOut(reason);
        }

        public override UserEconomy GetUserEconomy()
        {
            return UserEconomy.SecureGuest;
        }

        public override string GetUserTypeForZTrack()
        {
            return ZTrackUserType;
        }

        public override bool CanRestore()
        {
            return HasCachedCredentials();
        }

        protected override void ClearSavedCredentials()
        {
            DeleteCredentials();
        }

        protected override void Dispose(bool isDisposing)
        {
            if (loginRequest != null)
            {
                loginRequest.Dispose();
                loginRequest = null;
            }

            // After this, any callback that still arrives only clears the in-flight state and
            // raises no notification.
            disposed = true;
        }

        private void HandleLoginSuccess(EPResponse response)
        {
            loginRequestInFlight = false;
            loginRequest = null;
            if (disposed)
            {
                return;
            }

            // The cache is written only after ApplyLoginAnswer accepts the answer, so a rejected
            // login never overwrites a pair that worked before.
            if (!Authentication.ApplyLoginAnswer(this, response.GetResultDictionary(), false))
            {
                NotifyLoginFailed(response.errorCode, response.payload);
                return;
            }

            StoreCachedCredentials(email, password);
            NotifyLoginCompleted();
        }

        private void HandleLoginFailure(EPResponse response)
        {
            loginRequestInFlight = false;
            loginRequest = null;
            if (disposed)
            {
                return;
            }

            Singleton<Log>.instance.Warning("SecureGuestUser login failed with errorCode={0}", response.errorCode);
            NotifyLoginFailed(response.errorCode, response.payload);
        }
    }
}
