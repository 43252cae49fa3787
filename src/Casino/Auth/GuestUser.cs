using Wellezo.Casino.Config;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// An anonymous account bound to the device. It logs in through EP GUEST_LOGIN, whose answer
    /// fills the user data; a guest that has logged in on this device before can be restored.
    /// </summary>
    public class GuestUser : User
    {
        public const string ZTrackUserType = "guest";

        /// <summary>
        /// Uid of the guest account last logged in on this device; its presence makes the guest
        /// restorable.
        /// </summary>
        public const string GuestUidKey = "GuestUid";

        /// <summary>
        /// Read when a secure guest account is created, so the server can carry the guest's play
        /// over to it.
        /// </summary>
        public const string PlayedAsUnsecureGuestKey = "PlayedAsUnsecureGuest";

        private GuestEpAuthRequest loginRequest;
        private bool disposed;

        public GuestUser() : base()
        {
        }

        public override void LogIn()
        {
            if (loginRequestInFlight)
            {
                Singleton<Log>.instance.Warning("GuestUser.LogIn called while a login request is in flight, ignoring");
                return;
            }

            loginRequestInFlight = true;
            NotifyLoginStarted();

            loginRequest = new GuestEpAuthRequest();
            NotifyEndpointCallStarted();
            loginRequest.Send(Authentication.ValidateLoginResponse, HandleLoginSuccess, HandleLoginFailure);
        }

        /// <summary>
        /// The logout event and the clearing of saved credentials come first; the base then tells
        /// the server and drops this user.
        /// </summary>
        public override void LogOut(LogoutReason reason)
        {
            NotifyLogout(reason);
            base.LogOut(reason);
        }

        public override UserEconomy GetUserEconomy()
        {
            return UserEconomy.Guest;
        }

        public override string GetUserTypeForZTrack()
        {
            return ZTrackUserType;
        }

        public override bool CanRestore()
        {
            return LocalStorage.IsInstanceValid() && LocalStorage.instance.HasKey(GuestUidKey);
        }

        protected override void ClearSavedCredentials()
        {
            if (LocalStorage.IsInstanceValid())
            {
                LocalStorage.instance.DeleteKey(GuestUidKey);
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

        private void HandleLoginSuccess(EPResponse response)
        {
            loginRequestInFlight = false;
            loginRequest = null;
            if (disposed)
            {
                return;
            }

            if (!Authentication.ApplyLoginAnswer(this, response.GetResultDictionary(), false))
            {
                NotifyLoginFailed(response.errorCode, response.payload);
                return;
            }

            if (LocalStorage.IsInstanceValid())
            {
                LocalStorage.instance.SetString(GuestUidKey, uid);
                LocalStorage.instance.SetBool(PlayedAsUnsecureGuestKey, true);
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

            Singleton<Log>.instance.Warning("GuestUser login failed with errorCode={0}", response.errorCode);
            NotifyLoginFailed(response.errorCode, response.payload);
        }
    }
}
