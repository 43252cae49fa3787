/*
 * Exposes Facebook SDK access through the ICasinoFacebook interface, backed by a private
 * implementation that forwards to the static FB class. Init creates that implementation. SDK
 * returns it and, if Init was never called, logs an error and creates it on demand. The app id
 * comes from a cached feature when one is available, and from FBSettings otherwise. The
 * implementation keeps the init, hide-Unity and login callbacks in fields and invokes them from
 * its own SDK callbacks, while Api passes its callback through a closure.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Auth {
    public static class FacebookUtility {
        /// <summary>
        /// ConvertToFacebookHttpMethod maps these values to SDK methods, and any undefined value
        /// falls back to GET.
        /// </summary>
        public enum FacebookHttpMethod {
            Delete = 0,
            Get = 1,
            Post = 2
        }

        /// <summary>
        /// Null until Init or the first SDK access.
        /// </summary>
        private static ICasinoFacebook facebook;

        public static string appId {
            get {
                // The feature is looked up on every access, and both branches log, so each read
                // produces a log line.
                var feature = CasinoApp.instance.features.GetCached<Wellezo.Casino.FacebookAppId.FacebookAppIdFeature>();
                if (feature == null) {
                    Singleton<Log>.instance.Error("FacebookUtility: Could not load FacebookAppIdFeature, using FBSettings.AppId={0}", FBSettings.AppId);
                    return FBSettings.AppId;
                }
                Singleton<Log>.instance.Channel("FacebookUtility: using appIdFeature.appId={0}", feature.appId);
                return feature.appId;
            }
        }

        public static void Init() {
            // Calling Init again replaces the instance, which drops any callbacks stored on the
            // old one.
            facebook = new DefaultFacebook();
        }

        /// <summary>
        /// Wrapper Class for calling Facebook SDK methods
        /// </summary>
        public static ICasinoFacebook SDK {
            get {
                if (facebook == null) {
                    Singleton<Log>.instance.Error("Trying to get Facebook object before initializing FacebookUtility");
                    Init();
                }

                return facebook;
            }
        }

        /// <summary>
        /// Default Facebook implementation which just maps to the static
        /// methods inside the FB class
        /// </summary>
        private class DefaultFacebook : ICasinoFacebook {
            private const string Channel = "Facebook";

            /// <summary>
            /// LogIn stores its callback in this single handler. A later LogIn replaces it, so each
            /// login response goes to whichever callback was stored last. Api keeps its own callback.
            /// </summary>
            private FacebookApiComplete facebookApiCompleteHandler;
            private FacebookInitComplete facebookInitCompleteHandler;
            private FacebookHideUnity facebookHideUnityHandler;

            public bool IsInitialized() {
                return FB.IsInitialized;
            }

            public void Initialize(
                FacebookInitComplete onInitComplete,
                FacebookHideUnity hideUnityDelegate = null,
                string authResponse = null
                ) {
                // Handlers are stored before FB.Init so they are in place when OnFacebookInit or
                // OnHideUnity fire. A second Initialize overwrites both, setting the hide handler
                // to null if it is omitted.
                facebookInitCompleteHandler = onInitComplete;
                facebookHideUnityHandler = hideUnityDelegate;
                // appId is read twice here, once for the log and once for FB.Init, so the feature
                // lookup and its logging happen twice.
                Singleton<Log>.instance.Channel(Channel, "FLOW: DefaultFacebook initialize appId={0}", FacebookUtility.appId);
                FB.Init(
                    OnFacebookInit,
                    FacebookUtility.appId,
                    FBSettings.Cookie,
                    FBSettings.Logging,
                    FBSettings.Status,
                    FBSettings.Xfbml,
                    FBSettings.FrictionlessRequests,
                    OnHideUnity,
                    authResponse
                    );
            }

            public bool IsLoggedIn() {
                return FB.IsLoggedIn;
            }

            public void LogIn(string scope, FacebookApiComplete loginCallback = null) {
                facebookApiCompleteHandler = loginCallback;
                FB.Login(scope, OnFacebookResponse);
            }

            public void LogOut() {
                FB.Logout();
            }

            public string GetAccessToken() {
                return FB.AccessToken;
            }

            public string GetFacebookUserId() {
                return FB.UserId;
            }

            public void Api(string query, FacebookHttpMethod httpMethod,
                FacebookApiComplete callback = null, Dictionary<string, string> parameters = null) {
                var method = ConvertToFacebookHttpMethod(httpMethod);
                // Each call captures its own callback, so overlapping Api calls don't overwrite
                // each other's. When the callback is null, the result is discarded.
                FB.API(query, method, result => {
                    if (callback != null) {
                        callback(result.Error, result.Text);
                    }
                }, parameters);
            }

            public void ActivateApp() {
                FB.ActivateApp();
            }

            public void LogEvent(string logEvent, float valueToSum, Dictionary<string, object> Parameters) {
                FB.AppEvents.LogEvent(logEvent, valueToSum, Parameters);
            }

            public void LogPurchase(float purchaseAmount, string currencyCode = "USD",
                Dictionary<string, object> parameters = null) {
                FB.AppEvents.LogPurchase(purchaseAmount, currencyCode, parameters);
            }

            public int GetMaxAppRequestRecipients() {
                // Reads the limit from the lever named here, passing 49 as the default; the value
                // is not clamped.
                return CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.maxFacebookRequestRecipients", 49);
            }

            /// <summary>
            /// All arguments go straight to FB.AppRequest; maxInvites is not checked against
            /// GetMaxAppRequestRecipients here.
            /// </summary>
            public void AppRequest(string body, string[] ids, List<object> filters, string[] excludeIds, int? maxInvites, string dataText, string title, Facebook.FacebookDelegate resultDelegate) {
                FB.AppRequest(body, ids, filters, excludeIds, maxInvites, dataText, title, resultDelegate);
            }

            private void OnFacebookResponse(FBResult result) {
                // The handler is null when LogIn was called without a callback, and the response
                // is then ignored.
                if (facebookApiCompleteHandler != null) {
                    facebookApiCompleteHandler(result.Error, result.Text);
                }
            }

            private void OnFacebookInit() {
                if (facebookInitCompleteHandler != null) {
                    facebookInitCompleteHandler();
                }
            }

            /// <summary>
            /// isGameShown is passed through unchanged; without a hide delegate the SDK
            /// notification is dropped.
            /// </summary>
            private void OnHideUnity(bool isGameShown) {
                if (facebookHideUnityHandler != null) {
                    facebookHideUnityHandler(isGameShown);
                }
            }

            private Facebook.HttpMethod ConvertToFacebookHttpMethod(FacebookHttpMethod method) {
                switch (method) {
                    case FacebookHttpMethod.Delete:
                        return Facebook.HttpMethod.DELETE;
                    case FacebookHttpMethod.Get:
                        return Facebook.HttpMethod.GET;
                    case FacebookHttpMethod.Post:
                        return Facebook.HttpMethod.POST;
                    default:
                        // The bad value is logged and mapped to GET rather than thrown, so a value
                        // cast from an undefined number still sends a request.
                        Singleton<Log>.instance.Error("Encountered unsupported facebook http method {0}", method.ToString());
                        return Facebook.HttpMethod.GET;
                }
            }
        }
    }
}
