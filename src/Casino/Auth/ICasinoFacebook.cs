/*
 * Declares the Facebook operations behind FacebookUtility.SDK. FacebookUser's login calls them in
 * order: IsInitialized, then Initialize if needed, then LogIn with a comma-joined permission
 * scope, and finally IsLoggedIn, GetAccessToken and GetFacebookUserId to read the outcome.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// The Facebook calls the game makes, reached through FacebookUtility.SDK.
    /// </summary>
    public interface ICasinoFacebook
    {
        bool IsInitialized();

        /// <summary>
        /// FacebookUser passes only the completion callback, so the hide delegate and auth response
        /// stay null.
        /// </summary>
        void Initialize(FacebookInitComplete onInitComplete, FacebookHideUnity hideUnityDelegate = null, string authResponse = null);

        bool IsLoggedIn();

        /// <summary>
        /// FacebookUser treats non-empty error text as a failed login, and a missing session or
        /// empty token as a cancelled dialog.
        /// </summary>
        void LogIn(string scope, FacebookApiComplete loginCallback = null);

        void LogOut();

        string GetAccessToken();

        string GetFacebookUserId();

        void Api(string query, FacebookUtility.FacebookHttpMethod httpMethod, FacebookApiComplete callback = null, Dictionary<string, string> parameters = null);

        void ActivateApp();

        void LogEvent(string logEvent, float valueToSum, Dictionary<string, object> Parameters);

        void LogPurchase(float purchaseAmount, string currencyCode = "USD", Dictionary<string, object> parameters = null);

        int GetMaxAppRequestRecipients();

        void AppRequest(string body, string[] ids, List<object> filters, string[] excludeIds, int? maxInvites, string dataText, string title, Facebook.FacebookDelegate resultDelegate);
    }
}
