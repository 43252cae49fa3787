using Wellezo.Casino.Config;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.Config;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// An account signed in through Facebook. The Facebook SDK (FacebookUtility.SDK) gives the
    /// access token, which EP OAUTH2 (FacebookEpAuthRequest) turns into a game login. The user id
    /// and token are kept on the device, so a later start logs in again without the SDK dialog.
    /// </summary>
    public class FacebookUser : User
    {
        public const string ZTrackUserType = "facebook";

        /// <summary>
        /// Name under which the access token goes to the servers (EP parameter and AJAX query).
        /// </summary>
        public const string AccessTokenKey = "access_token";

        public const string StoredUidKey = "FacebookUid";
        public const string StoredAccessTokenKey = "FacebookAccessToken";

        private const string ScopeSeparator = ",";

        /// <summary>
        /// Set when the login converts this device's guest account into the Facebook account; sent
        /// as guest2fb with OAUTH2. A login on a device that has played as a guest sets it, and a
        /// completed conversion clears that mark.
        /// </summary>
        public bool guestToFacebook;

        /// <summary>
        /// Counter and kingdom that SendTrackRequest reports the permission flow under; the screen
        /// that starts the flow sets them.
        /// </summary>
        public string ztrackCounterCounter;
        public string ztrackCounterKingdom;

        private FacebookEpAuthRequest loginRequest;
        private bool disposed;

        public FacebookUser() : base()
        {
        }

        /// <summary>
        /// Keeps a Facebook user id and access token on the device for the next login, for example
        /// credentials handed over by another app.
        /// </summary>
        public static void StoreCredentials(string uid, string accessToken)
        {
            LocalStorage.instance.SetString(StoredUidKey, uid);
            LocalStorage.instance.SetString(StoredAccessTokenKey, accessToken);
            LocalStorage.instance.Save();
        }

        public static bool HasStoredCredentials()
        {
            return LocalStorage.IsInstanceValid()
                && !string.IsNullOrEmpty(LocalStorage.instance.GetString(StoredUidKey, null))
                && !string.IsNullOrEmpty(LocalStorage.instance.GetString(StoredAccessTokenKey, null));
        }

        /// <summary>
        /// With stored credentials the token goes straight to OAUTH2; otherwise the Facebook login
        /// dialog asks for the permissions of the pre-auth config first.
        /// </summary>
        public override void LogIn()
        {
            if (loginRequestInFlight)
            {
                Singleton<Log>.instance.Warning("FacebookUser.LogIn called while a login is in flight, ignoring");
                return;
            }

            loginRequestInFlight = true;
            NotifyLoginStarted();

            if (LocalStorage.IsInstanceValid() && LocalStorage.instance.GetBool(GuestUser.PlayedAsUnsecureGuestKey, false))
            {
                guestToFacebook = true;
            }

            if (HasStoredCredentials())
            {
                accessToken = new AuthCredential(AccessTokenKey, LocalStorage.instance.GetString(StoredAccessTokenKey, null));
                SendAuthRequest();
                return;
            }

            ICasinoFacebook facebook = FacebookUtility.SDK;
            if (facebook.IsInitialized())
            {
                PromptFacebookLogin();
            }
            else
            {
                facebook.Initialize(PromptFacebookLogin);
            }
        }

        /// <summary>
        /// Shows the Facebook permission dialog again: the current Facebook session and the stored
        /// token are dropped, and the login that follows raises loginCompleted as usual.
        /// </summary>
        public void PromptFacebookPermissions()
        {
            NotifyLogout(LogoutReason.PermissionRefreshFlow);
            accessToken = null;
            LogIn();
        }

        /// <summary>
        /// Reports a step of the permission flow (the Permissions_Track action) under the counter
        /// and kingdom set on this user.
        /// </summary>
        public void SendTrackRequest(string phylum, AjaxResponseDataValidator validator, AjaxResponseHandler onSuccess, AjaxResponseHandler onFailure)
        {
            TrackFacebookPermissionsRequest request = new TrackFacebookPermissionsRequest(ztrackCounterCounter, ztrackCounterKingdom, phylum);
            request.Send(validator, onSuccess, onFailure);
        }

        public override void LogOut(LogoutReason reason)
        {
            NotifyLogout(reason);
            base.LogOut(reason);
        }

        public override UserEconomy GetUserEconomy()
        {
            return UserEconomy.Facebook;
        }

        public override string GetUserTypeForZTrack()
        {
            return ZTrackUserType;
        }

        public override bool CanRestore()
        {
            return HasStoredCredentials();
        }

        protected override void LogOutSocialNetwork()
        {
            FacebookUtility.SDK.LogOut();
        }

        protected override void ClearSavedCredentials()
        {
            if (LocalStorage.IsInstanceValid())
            {
                LocalStorage.instance.DeleteKey(StoredUidKey);
                LocalStorage.instance.DeleteKey(StoredAccessTokenKey);
                LocalStorage.instance.Save();
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (loginRequest != null)
            {
                loginRequest.Dispose();
                loginRequest = null;
            }

            disposed = true;
        }

        private void PromptFacebookLogin()
        {
            if (disposed)
            {
                return;
            }

            string scope = string.Join(ScopeSeparator, PreAuthAppConfig.GetFacebookPermissions());
            FacebookUtility.SDK.LogIn(scope, OnFacebookLogin);
        }

        /// <summary>
        /// An SDK error fails the login; an answer without a signed-in session means the player
        /// closed the dialog.
        /// </summary>
        private void OnFacebookLogin(string error, string result)
        {
            if (disposed)
            {
                return;
            }

            ICasinoFacebook facebook = FacebookUtility.SDK;
            if (!string.IsNullOrEmpty(error))
            {
                Singleton<Log>.instance.Warning("FacebookUser: Facebook login failed, error={0}", error);
                loginRequestInFlight = false;
                NotifyLoginFailed(0, null);
                return;
            }

            string token = facebook.GetAccessToken();
            if (!facebook.IsLoggedIn() || string.IsNullOrEmpty(token))
            {
                Singleton<Log>.instance.Channel(Authentication.Channel, "FacebookUser: Facebook login cancelled, result={0}", result);
                loginRequestInFlight = false;
                NotifyLoginCancelled();
                return;
            }

            StoreCredentials(facebook.GetFacebookUserId(), token);
            accessToken = new AuthCredential(AccessTokenKey, token);
            SendAuthRequest();
        }

        private void SendAuthRequest()
        {
            loginRequest = new FacebookEpAuthRequest(this);
            NotifyEndpointCallStarted();
            loginRequest.Send(Authentication.ValidateLoginResponse, HandleLoginSuccess, HandleLoginFailure);
        }

        private void HandleLoginSuccess(EPResponse response)
        {
            loginRequestInFlight = false;
            loginRequest = null;
            if (disposed)
            {
                return;
            }

            if (!Authentication.ApplyLoginAnswer(this, response.GetResultDictionary(), true))
            {
                NotifyLoginFailed(response.errorCode, response.payload);
                return;
            }

            if (guestToFacebook && LocalStorage.IsInstanceValid())
            {
                LocalStorage.instance.DeleteKey(GuestUser.PlayedAsUnsecureGuestKey);
                LocalStorage.instance.Save();
            }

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

            Singleton<Log>.instance.Warning("FacebookUser login failed with errorCode={0}", response.errorCode);
            NotifyLoginFailed(response.errorCode, response.payload);
        }
    }
}
