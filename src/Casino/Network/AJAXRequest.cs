/*
 * Wraps a call to a PHP action endpoint on the server. The constructor fixes the URL, keeps the
 * user's valid credentials and adds device and locale query parameters, and subclasses add request
 * data through AddParameter. Send stores the validator, success and failure callbacks, fills any
 * gaps with defaults, then hands off to the base ServerRequest send. When the raw response
 * arrives, HandleRawResponse decodes it as UTF-8 JSON into an AjaxResponse, runs the validator,
 * and schedules either the success or the failure callback for the next frame. AssembleParameters,
 * an override of the base request hook, packs action, options and request data into one JSON post
 * field and adds the credential query parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Wellezo.Casino.Auth;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Casino.Utility;


namespace Wellezo.Casino.Network
{
    //
    // Static Data Structures
    //

    public delegate bool AjaxResponseDataValidator(AjaxResponse response);
    public delegate void AjaxResponseHandler(AjaxResponse response);

    public abstract class AjaxRequest : ServerRequest, ICancelable
    {
        public const string Channel = "AJAX";

        #region Protected and Private Data Members
        /// <summary>
        /// Serialized as the payload's actionOption object; subclasses add or overwrite entries
        /// through SetActionOption.
        /// </summary>
        private Dictionary<string, object> actionOptions;
        /// <summary>
        /// Filled through AddParameter and serialized as the payload's requestData object; a
        /// repeated key keeps only the last value.
        /// </summary>
        private Dictionary<string, object> requestData;
        //Adding support for signed request on Mobile devices as well.
        private AuthCredential signedRequest;
        /// <summary>
        /// Stays null unless the user's access token passed IsValid at construction; when set, its
        /// key and token become a query parameter in AssembleParameters.
        /// </summary>
        private AuthCredential accessToken;
        /// <summary>
        /// The three callbacks persist across Send calls: a null argument to Send leaves the
        /// earlier callback in place, and VerifyCallbacks fills any that are still missing with a
        /// default.
        /// </summary>
        private AjaxResponseDataValidator validatorCallback;
        private AjaxResponseHandler successCallback;
        private AjaxResponseHandler failureCallback;
        #endregion


        /// <summary>
        /// Uses the active server's AJAX path, so action "Loyalty_GetLoyaltyData" gives the URL
        /// ajaxPath + "/Loyalty_GetLoyaltyData.php".
        /// </summary>
        public AjaxRequest(string action) : this(action, ServerConfig.activeServer.ajaxPath) { }
        public AjaxRequest(string action, string ajaxPath) : base(ajaxPath + "/" + action + ".php")
        {
            this.actionName = action;
            actionOptions = new Dictionary<string, object>();
            // Every request starts with this option set to true; a subclass can overwrite it
            // through SetActionOption.
            actionOptions["excludeRequestDataOnResponse"] = true;
            requestData = new Dictionary<string, object>();

            //Adding the signed request and access token.
            User user = CasinoApp.instance.user;
            // With no user, no credentials and no anonymousId are attached, but the device
            // parameters below are still added.
            if(user != null)
            {
                AuthCredential tmpAccessToken = user.accessToken;
                AuthCredential tmpSignedRequest = user.signedRequest;

                // A missing or invalid credential is left null here, which makes
                // AssembleParameters skip it.
                if(tmpAccessToken != null && tmpAccessToken.IsValid())
                {
                    accessToken = tmpAccessToken;
                }
                if(tmpSignedRequest != null && tmpSignedRequest.IsValid())
                {
                    signedRequest = tmpSignedRequest;
                }

                //Note: don't fall back to deviceID if there's no anonymous ID.
                // Oltp is expecting to receive a non-null, but possibly empty, string.
                if(UserData.anonymousId != null)
                {
                    AddQueryParameter("anonymousId", UserData.anonymousId.zLiveId);
                }
            }

            DeviceInfo deviceInfo = DeviceInfo.currentDevice;

            AddQueryParameter("platformid", (int)deviceInfo.platformId);
            AddQueryParameter("carrier", (int)deviceInfo.carrierId);
            AddQueryParameter("v", deviceInfo.appVersion);
            AddQueryParameter("resolution", deviceInfo.resolutionSize);
            AddQueryParameter("UTC", CasinoUtility.GetTimeZoneCode());
            // Commas are stripped from the model name, so a model string "Phone1,2" is sent as
            // "Phone12".
            AddQueryParameter("model", deviceInfo.deviceModel.Replace(",", string.Empty));
            AddQueryParameter("systemMemory", deviceInfo.GetSystemMemory());

            string ipid = deviceInfo.uniqueDeviceId;
            AddQueryParameter("ipid", ipid);

            //ADID,IDFA
            string advertisementId = deviceInfo.advertisementId;
            // The advertisement ID parameter is left out entirely when null or empty rather than
            // sent blank.
            if(!string.IsNullOrEmpty(advertisementId))
            {
                AddQueryParameter("advertisementId", advertisementId);
            }
            // Locale goes into both the query string and the JSON request data.
            AddQueryParameter("locale", Localization.Manager.instance.currentLanguage);
            AddParameter("locale", Localization.Manager.instance.currentLanguage);
            AddQueryParameter("osVersion", DeviceInfo.currentOperatingSystem.osVersion);
        }

        public string actionName { get; private set; }

        /// <summary>
        /// Passing nulls keeps any callbacks set by an earlier Send; on a first send
        /// VerifyCallbacks installs the default validator and handlers.
        /// </summary>
        public override void Send()
        {
            Log.instance.Channel(Channel, "Action={0}, AjaxRequest.Send called w/ out callbacks", this.actionName);
            Send(null, null, null);
        }


        public virtual void Send(AjaxResponseDataValidator validator, AjaxResponseHandler onSuccess = null, AjaxResponseHandler onFailure = null)
        {
            Log.instance.Channel(Channel, "Action={0}, AjaxRequest.Send called w/ callbacks", this.actionName);
            // Clears the flag that HandleRawResponse checks, so a request that was cancelled
            // before can deliver its response when sent again.
            isCanceled = false;
            if (validator != null)
            {
                this.validatorCallback = validator;
            }
            if (onSuccess != null)
            {
                this.successCallback = onSuccess;
            }
            if (onFailure != null)
            {
                this.failureCallback = onFailure;
            }
            // Runs before base.Send, so HandleRawResponse never meets a null validator or success
            // callback.
            VerifyCallbacks();
            base.Send();
        }

        /// <summary>
        /// Values are stored as objects and turned into JSON later by Json.Serialize in
        /// AssembleParameters.
        /// </summary>
        protected void AddParameter(string key, object value)
        {
            requestData[key] = value;
        }

        protected void SetActionOption(string key, object value)
        {
            this.actionOptions[key] = value;
        }

        protected override void HandleRawResponse(bool success, int errorCode, byte[] rawData)
        {
            // A cancelled request drops its response: neither the success nor the failure callback
            // runs.
            if (isCanceled)
                return;

            // A transport failure or an empty body gives the failure callback an empty
            // AjaxResponse, whose success is false and code is -1.
            if (!success || rawData == null || rawData.Length <= 0)
            {
                Log.instance.Warning("{0}: Action={1}, Request failed, success={2}, errorCode={3}, calling fail handler", Channel, this.actionName, success, errorCode);
                HandleFailure(new AjaxResponse());
                return;
            }

            string rawDataString = Encoding.UTF8.GetString(rawData, 0, rawData.Length);
            Log.instance.Channel(Channel, "Action={0} response={1} for request={2}", this.actionName, rawDataString, baseUrl);

            CheckableDictionary json = new JSONDictionary(rawDataString);
            AjaxResponse response = new AjaxResponse(json);

            // Success is reported only when the validator returns true; otherwise the parsed
            // response, with its server code and message, goes down the failure path.
            if (validatorCallback == null || !validatorCallback(response))
            {
                Log.instance.Warning("{0}: Action={1}, Validation failed, calling failure callback", Channel, this.actionName);
                HandleFailure(response);
                return;
            }

            // Both outcomes are deferred through InvokeOnNextFrame with this request as the
            // requester, so callbacks run on a later frame rather than inside this handler.
            CasinoUtility.InvokeOnNextFrame(this, delegate
            {
                Log.instance.Channel(Channel, "Action={0}, Request succeeded, calling success callback", this.actionName);
                successCallback(response);
            });
        }


        /// <summary>
        /// Only the response is null-checked here; whether a failure callback exists is checked
        /// when the deferred delegate runs.
        /// </summary>
        private void HandleFailure (AjaxResponse response)
        {
          if (response == null)
          {
            Log.instance.Error("AjaxRequest.HandleFailure called with invalid response object, aborting failure handling");
            return;
          }

          CasinoUtility.InvokeOnNextFrame(this, delegate
            {
              if (failureCallback != null)
              {
                  failureCallback(response);
              }
          });
        }

        /// <summary>
        /// Produces a single POST field zpAjaxRequest holding JSON such as
        /// {"action":"Loyalty_GetLoyaltyData","actionOption":{"excludeRequestDataOnResponse":true},"requestData":{"locale":...,"shouldFetchAllData":true}}.
        /// </summary>
        protected override void AssembleParameters()
        {
            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload["action"] = actionName;
            payload["actionOption"] = actionOptions;
            payload["requestData"] = requestData;

            string payloadJSONString = Json.Serialize(payload);
            AddPostParameter("zpAjaxRequest", payloadJSONString);

            // Trying to send access token and signed request on all the calls to Loyalty Ajax
            // Loyalty feature is not web specific.
            if(signedRequest != null)
            {
                AddQueryParameter("signed_request", signedRequest.token);
            }

            if(accessToken != null)
            {
                // The access token supplies its own query key, unlike the signed request, which
                // always uses signed_request.
                AddQueryParameter(accessToken.key, accessToken.token);
            }

            // Logs only whether each credential is present, not the token values.
            Log.instance.Channel(Channel, "zpAjaxRequest => {0} signedRequest={1} accessToken={2}", payloadJSONString, signedRequest != null, accessToken != null);

        }

        /// <summary>
        /// Fills only the callbacks that are still null, so callbacks given to an earlier Send are
        /// kept.
        /// </summary>
        private void VerifyCallbacks()
        {
            if (validatorCallback == null)
            {
                Log.instance.Warning("{0}: Action={1}, a validator callback is required for all requests. Using default, but you should consider passing in your own", Channel, this.actionName);
                validatorCallback = DefaultResponseValidator;
            }
            if (successCallback == null)
            {
                successCallback = DefaultSuccessHandler;
            }
            if (failureCallback == null)
            {
                failureCallback = DefaultFailureHandler;
            }
        }

        private void DefaultSuccessHandler(AjaxResponse response)
        {
            Log.instance.Channel(Channel, "Success: Request={0} returned error code={1}. No handler provided", this.actionName, response.code);
        }

        private void DefaultFailureHandler(AjaxResponse response)
        {
            Log.instance.Channel(Channel, "Failure: Request={0} returned error code={1}. No handler provided", this.actionName, response.code);
        }

        /// <summary>
        /// Accepts any response the server marked successful that has a responseData object, even
        /// an empty one, unlike AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty.
        /// </summary>
        public bool DefaultResponseValidator(AjaxResponse response)
        {
            return (response != null) && response.success && !(null == response.responseData);
        }


        /// <summary>
        /// The explicit ICancelable implementation forwards to the inherited Cancel.
        /// </summary>
        void ICancelable.Cancel()
        {
            Cancel();
        }
    }
}
