/*
 * Supplies an app ID and a game ID fetched from the server, with fallbacks while none has arrived.
 * Init subscribes SendAppIdRequest to ServerConfig.activeServerChanged, sends the first request,
 * and finishes initialization at once without waiting for the reply. A reply that passes
 * ValidateServerResponse overwrites both stored values and raises AppIdChanged. A failed request
 * is only logged, so earlier values or the fallbacks stay in effect. Dispose removes the
 * subscription.
 */
using System;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FacebookAppId
{
    [CasinoFeature(Name)]
    public class FacebookAppIdFeature : Feature
    {
        public const string Channel = Name;
        public const string Name = "FacebookAppIdFeature";

        private const string AppIdResponseKey = "appId";
        private const string GameIdResponseKey = "gameId";
        private const string GameIdLeverAppIdKey = "AppId";

        private string appIdInternal;
        private string gameIdInternal;

		/// <summary>
		/// Raised with the new app ID only after both values from a reply are stored and non-empty;
		/// subscribers read the game ID from the gameId property.
		/// </summary>
		public event Action<string> AppIdChanged;

        public FacebookAppIdFeature()
        {
        }

        public string appId
        {
            get
            {
                if (string.IsNullOrEmpty(appIdInternal))
                {
                    // An empty or unset stored value falls back to FBSettings.AppId.
                    return FBSettings.AppId;
                }
                else
                {
                    return appIdInternal;
                }
            }
        }

        public string gameId
        {
            get
            {
                if (string.IsNullOrEmpty(gameIdInternal))
                {
                    // Without a stored game ID, the lever stored under "AppId" is used, with null
                    // passed to Get as the default.
                    string leverGameId = CasinoApp.instance.levers.Get<string>(GameIdLeverAppIdKey, null);
                    Log.instance.Channel(Channel, "gameIdInternal=null, returning leverGameId={0}", leverGameId);
                    return leverGameId;
                }
                else
                {
                    return gameIdInternal;
                }
            }
        }

        protected override void Init()
        {
            Log.instance.Channel(Channel, "FLOW: FacebookAppIdFeature: Init");

			ServerConfig.activeServerChanged += SendAppIdRequest;
			SendAppIdRequest();
			// Initialization is reported before the reply arrives, so appId and gameId may still
			// return their fallbacks at this point.
			FinishInitialization(true);
        }

        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            Log.instance.Channel(Channel, "FLOW: FacebookAppIdFeature: ShouldDestroyOnRefresh");

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            Log.instance.Channel(Channel, "FLOW: FacebookAppIdFeature: Dispose");

            // Unsubscribing here stops a disposed feature from sending a request on the next
            // server change.
            ServerConfig.activeServerChanged -= SendAppIdRequest;

            base.Dispose(disposing);
        }

        private void SendAppIdRequest()
        {
            Log.instance.Channel(Channel, "FLOW: FacebookAppIdFeature: SendAppIdRequest");

            GetFacebookAppIdRequest request = new GetFacebookAppIdRequest();
            request.Send(ValidateServerResponse, OnValidateSuccess, OnValidateFailure);
        }

        private bool ValidateServerResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            string receivedAppId = response.responseData.GetString(AppIdResponseKey, null);
            string receivedGameId = response.responseData.GetString(GameIdResponseKey, null);

            // success, not null or empty, has APP-ID and GameId
            return !string.IsNullOrEmpty(receivedAppId) && !string.IsNullOrEmpty(receivedGameId);
        }

        private void OnValidateSuccess(AjaxResponse response)
        {
            appIdInternal = response.responseData.GetString(AppIdResponseKey, null);
            gameIdInternal = response.responseData.GetString(GameIdResponseKey, null);

            Log.instance.Channel(Channel, "FLOW: Received a new app ID from the server appId={0} gameId={1}", appIdInternal, gameIdInternal);

            if (string.IsNullOrEmpty(appIdInternal))
            {
                Log.instance.Error("FacebookAppIdFeature.OnValidateSuccess encountered invalid app id");
                return;
            }

            if (string.IsNullOrEmpty(gameIdInternal))
            {
                Log.instance.Error("FacebookAppIdFeature.OnValidateSuccess encountered invalid game id");
                return;
            }

			if (AppIdChanged != null)
			{
				AppIdChanged(appIdInternal);
			}
			else
			{
				Log.instance.Channel(Channel, "FLOW: AppIdChanged=null no handlers");
			}
        }

        private void OnValidateFailure(AjaxResponse response)
        {
            // The stored values are left as they were.
            Log.instance.Channel(Channel, "Failed to get a new app ID and game ID from the server");
        }
    }
}
