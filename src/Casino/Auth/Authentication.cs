using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Zdk;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// What every kind of login does with the server's answer: the result dictionary ("res") fills
    /// the user's data, the session credentials in it are kept for later requests, and a DAPI
    /// session is started when the answer hands one out.
    /// </summary>
    public static class Authentication
    {
        public const string Channel = "LOGIN";

        /// <summary>
        /// Keys of the login answer's result dictionary, besides the UserData keys.
        /// </summary>
        public const string SignedRequestKey = "signed_request";
        public const string DapiSessionKey = "dapi_session";
        public const string DapiExpiryKey = "dapi_expiry";

        /// <summary>
        /// A login answer counts only when it is successful and carries a result dictionary.
        /// </summary>
        public static bool ValidateLoginResponse(EPResponse response)
        {
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            CheckableDictionary result = response.GetResultDictionary();
            return result != null && result.Count > 0;
        }

        /// <summary>
        /// Fills the user's data from the result of a login answer (the Facebook reader for a
        /// Facebook login, the guest reader otherwise) and keeps its session credentials. Returns
        /// false when the user ends up without a complete identity (snid and uid).
        /// </summary>
        public static bool ApplyLoginAnswer(User user, CheckableDictionary result, bool isFacebookLogin)
        {
            if (user == null || user.userData == null)
            {
                Singleton<Log>.instance.Error("Authentication.ApplyLoginAnswer called without user data, user={0}", user);
                return false;
            }

            if (result == null || result.Count == 0)
            {
                Singleton<Log>.instance.Error("Authentication.ApplyLoginAnswer called with an empty result for user={0}", user.GetUserTypeForZTrack());
                return false;
            }

            if (isFacebookLogin)
            {
                user.userData.InitFBUserFromDictionary(result);
            }
            else
            {
                user.userData.InitFromGuestDictionary(result);
            }

            string signedRequest = result.GetString(SignedRequestKey, null);
            if (!string.IsNullOrEmpty(signedRequest))
            {
                user.signedRequest = new AuthCredential(SignedRequestKey, signedRequest);
            }

            string dapiSession = result.GetString(DapiSessionKey, null);
            if (!string.IsNullOrEmpty(dapiSession))
            {
                user.dapiSession = new AuthCredential(DapiSessionKey, dapiSession);
                user.dapiExpiry = new AuthCredential(DapiExpiryKey, result.GetString(DapiExpiryKey, string.Empty));
            }

            if (user.zid == null)
            {
                Singleton<Log>.instance.Error("Authentication.ApplyLoginAnswer: the login answer named no snid and uid, result={0}", result);
                return false;
            }

            Singleton<Log>.instance.Channel(Channel, "Login answer applied for zid={0}", user.zid);
            BeginUserSession(user);
            return true;
        }

        /// <summary>
        /// Starts the DAPI user session for a user whose login answer handed one out; without it
        /// the API client keeps its current context.
        /// </summary>
        private static void BeginUserSession(User user)
        {
            if (user.dapiSession == null || !user.dapiSession.IsValid() || user.userData.zLiveId == null)
            {
                return;
            }

            long zid;
            if (!long.TryParse(user.userData.zLiveId.zLiveId, out zid))
            {
                Singleton<Log>.instance.Error("Authentication.BeginUserSession: zid={0} is not a number", user.userData.zLiveId.zLiveId);
                return;
            }

            BehaviorSingleton<CasinoUsersessionManager>.instance.BeginUserSession(
                (SNID)user.userData.snid.snid,
                zid,
                user.dapiSession.token,
                user.dapiExpiry != null ? user.dapiExpiry.token : string.Empty,
                user.uid);
        }
    }
}
