#define CASINO_LOG

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Casino.Network
{
    /*
        
    # EP Request

    This is the latest implementation of a request to the EP servers for Casino. The goal of EPRequest is to encapsulate all user
    information (in one place!), expose only the absolute necessary types in a public interface, and allow other developers to only provide
    commandName and query parameters.

    */
    public abstract class EPRequest : ServerRequest
    {
        #region Constants

        /// <summary>
        /// Not referenced by the constructor below, which appends "/ep.php" itself; keep the two in
        /// step if the path changes.
        /// </summary>
        public const string Endpoint  = "ep.php";
        public const string PostDataKey = "POST";
        public const string Channel = "EP";

        #endregion

        #region Instance Members

        private Dictionary<string, object> parameters;
        private Dictionary<string, object> postParameters;

        private EPResponseDataValidator validatorCallback;
        private EPResponseHandler successCallback;
        private EPResponseHandler failureCallback;

        #endregion

        #region Constructors

        /// <summary>
        /// Base parameters are read here, not in Send, so device and login values are fixed when
        /// the request is built. A request built before login and sent after it carries no auth
        /// credentials.
        /// </summary>
        public EPRequest(string commandName) : base(ServerConfig.activeServer.baseUrl + "/ep.php")
        {
            this.commandName = commandName;
            parameters = new Dictionary<string, object>();
            postParameters = new Dictionary<string, object>();
            AddBaseParameters();
        }

        #endregion

        #region Events

        /// <summary>
        /// An event that fires every time an unsuccessful response
        /// comes back from EP. Returning true stops the handling and
        /// calls the failure handler.
        /// </summary>
        public static event EPResponseDataValidator globalFailureHandler;

        #endregion

        #region Properties

        public string commandName { get; private set; }

        #endregion

        #region Private Functions

        private void AddBaseParameters()
        {
            AddParameter(key: "locale", value: Wellezo.Casino.Utility.DeviceInformation.DeviceInfo.currentDevice.deviceLocale);
            AddParameter(key: "platformid", value: (int) Utility.DeviceInformation.DeviceInfo.currentDevice.platformId);
            AddParameter(key: "v", value: Utility.DeviceInformation.DeviceInfo.currentDevice.appVersion);
            AddParameter(key: "UTC", value: CasinoUtility.GetTimeZoneCode());
            AddParameter(key: "ipid", value: Utility.DeviceInformation.DeviceInfo.currentDevice.uniqueDeviceId);
            AddParameter(key: "carrier", value: (int) Utility.DeviceInformation.DeviceInfo.currentDevice.carrierId);
            // Commas are stripped from the model before it goes into the query string.
            AddParameter(key: "model", value: Utility.DeviceInformation.DeviceInfo.currentDevice.deviceModel.Replace(oldValue: ",", newValue: string.Empty));
            // This goes straight into the query parameters, not into parameters. GetAllParameters
            // never returns it, and AddParameter cannot override it.
            AddQueryParameter(key: "systemMemory", val: Utility.DeviceInformation.DeviceInfo.currentDevice.GetSystemMemory());
            
            // Send ios7ipid if ios and ipid.
            if (Utility.DeviceInformation.DeviceInfo.currentOperatingSystem.IsIos() == true)
            {
                // The same unique device id is also sent under "ipid" above; on iOS both keys are
                // present.
                AddParameter(key: "ios7ipid", value: Utility.DeviceInformation.DeviceInfo.currentDevice.uniqueDeviceId);
            }
            
            var advertisementId= Utility.DeviceInformation.DeviceInfo.currentDevice.advertisementId;
            if (!String.IsNullOrEmpty(advertisementId))
            {
                AddParameter(key: "advertisementId", value: advertisementId);
            }

            // Auth credentials
            var user = CasinoApp.instance.user;
            if (user != null)
            {
                var accessToken = user.accessToken;
                var signedRequest = user.signedRequest;

                if (accessToken != null && accessToken.IsValid())
                {
                    // The query key comes from the token object itself, so the parameter name
                    // depends on the credential type.
                    AddParameter(key: accessToken.key, value: accessToken.token);
                }

                if (signedRequest != null && signedRequest.IsValid())
                {
                    AddParameter(key: signedRequest.key, value: signedRequest.token);
                }
                // Added only when a user exists. Like systemMemory, it bypasses parameters and
                // goes straight into the query.
                if (UserData.anonymousId != null)
                {
                    AddQueryParameter("anonymousId", UserData.anonymousId.zLiveId);
                }
            }
        }

        #endregion

        #region Send Functions

        /// <summary>
        /// Execute a request with the set command and parameters.
        /// If no validator callback is provided, a default one will be used.
        /// This function WILL NOT set the success or error callback, so they
        /// will remain with the default definitions. If you would like to set
        /// these functions, refer to the other Send override options.
        /// </summary>
        /// <returns>void</returns>
        public override void Send()
        {
            Singleton<Log>.instance.Channel(Channel, "Command={0}, EPRequest.Send called w/ out callbacks", commandName);
            // Null arguments keep any callbacks already set. VerifyCallbacks fills the rest with
            // the logging defaults.
            Send(validator: null, onSuccess: null, onFailure: null);
        }

        /// <summary>
        /// Execute a request with the set command and parameters. 
        /// If any of the callbacks are not provided, a default will
        /// be used that logs the command and the response's error code.
        /// </summary>
        /// <param name="validator">A delegate (pointer) to a function that returns true if the response is valid.</param>
        /// <param name="onSuccess">A delegate (pointer) to the function to execute on a successful call. Will run on the next frame.</param>
        /// <param name="onFailure">A delegate (pointer) to the function to execute on a failed call. Will run on the next frame.</param>
        /// <returns>void</returns>
        public void Send(EPResponseDataValidator validator, EPResponseHandler onSuccess, EPResponseHandler onFailure)
        {
            Singleton<Log>.instance.Channel(Channel, "Command={0}, EPRequest.Send called w/ callbacks", commandName);
            // Null arguments never clear a callback. Calling Send again with nulls reuses the
            // earlier callbacks.
            if (validator != null)
            {
                validatorCallback = validator;
            }
            if (onSuccess != null)
            {
                successCallback = onSuccess;
            }
            if (onFailure != null)
            {
                failureCallback = onFailure;
            }

            // Must run before base.Send. HandleRawResponse calls successCallback without a null
            // check.
            VerifyCallbacks();
            base.Send();
        }
        #endregion

        #region Send Helper Functions

        protected override void HandleRawResponse(bool success, int errorCode, byte[] rawData)
        {
            // A canceled request calls neither the success nor the failure callback.
            if (isCanceled){
                return;
            }

            // Transport failure, a non-200 status after retries, or an empty body all give an
            // empty EPResponse. Its errorCode is 0, so wasSuccessful is false.
            if (!success || rawData == null || 0 >= rawData.Length)
            {
                Singleton<Log>.instance.Warning("{0}: Command={1}, Request failed, success={2}, errorCode={3}, calling fail handler", Channel, commandName, success, errorCode);
                HandleFailure(new EPResponse());
                return;
            }

            string strResponse = Encoding.UTF8.GetString(rawData, 0, rawData.Length);
            Singleton<Log>.instance.Channel(Channel, "Command={0} response={1} for request={2}", commandName, strResponse, this.baseUrl);

            JSONDictionary responseRoot = new JSONDictionary(strResponse);
            // If the command-named element is missing or empty, the whole root is used as the
            // payload.
            JSONDictionary responseData = responseRoot.GetDictionaryCheckable<JSONDictionary>(commandName);
            if (responseData != null && responseData.Count > 0)
            {
                // if the request command name exists in the response (it is normal & preferential for it to)
                // set the response data to be the root data of that element
                responseRoot = responseData;
            }

            EPResponse response = new EPResponse(responseRoot);

            // The global handler is consulted only for unsuccessful responses. If it returns
            // false, handling falls through to the validator. The default validator still rejects
            // the response, but a custom one may accept it.
            if (!response.wasSuccessful)
            {
                if (globalFailureHandler != null) 
                {
                    // With several subscribers, only the last handler's return value decides.
                    bool shouldFail = globalFailureHandler(response);
                    if (shouldFail) 
                    {
                        Singleton<Log>.instance.Channel(Channel, "Command={0}, global failure handler demanded stop, error code={1}, calling failure handler.",  commandName, response.errorCode);
                        HandleFailure(response);
                        return;
                    }
                }
            }

            if (validatorCallback == null || !validatorCallback(response))
            {
                Singleton<Log>.instance.Warning("{0}: Command={1}, Validation failed, calling failure callback", Channel, commandName);
                HandleFailure(response);
                return;
            }

            // since this happens in system asynchronous handling, we want the next few lines to execute w/n
            // the context of the game's initialized systems, so run on the next frame.
            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                Singleton<Log>.instance.Channel(Channel, "Command={0}, Request succeeded, calling success callback",  commandName);
                successCallback(response);
            });
        }

        private void HandleFailure(EPResponse response)
        {
            if (response == null)
            {
                Singleton<Log>.instance.Error("EPRequest.HandleFailure called with invalid response object, aborting failure handling");
                return;
            }

            // since this happens in system asynchronous handling, we want the next few lines to execute w/n
            // the context of the game's initialized systems, so run on the next frame.
            CasinoUtility.InvokeOnNextFrame(this, () =>
            {
                if (failureCallback != null)
                {
                    failureCallback(response);
                }
            });
        }

        /// <summary>
        /// With an empty command nothing is added to the query, but the base Send still sends the
        /// request.
        /// </summary>
        protected override void AssembleParameters()
        {
            if (string.IsNullOrEmpty(commandName))
            {
                Singleton<Log>.instance.Channel(Channel, "Attempting to initialize a message with a null command");
                return;
            }

            // add post body params
            foreach (var param in GetPostData())
            {
                // AddParameter rejects null values, so ToString is not called on null here.
                AddPostParameter(param.Key, param.Value.ToString());
            }

            // add parameters
            foreach (var param in GetAllParameters())
            {
                // AddQueryParameter keeps the first value. Keys already added in the constructor
                // (systemMemory, anonymousId) win over same-named entries here. A "cmd" entry in
                // parameters would also win over the command name added next.
                AddQueryParameter(param.Key, param.Value.ToString());
            }

            // command name
            AddQueryParameter("cmd", commandName);
        }

        public IEnumerable<KeyValuePair<string, object>> GetAllParameters()
        {
            foreach (var param in parameters)
            {
                yield return param;
            }
        }

        public IEnumerable<KeyValuePair<string, object>> GetPostData()
        {
            foreach (var param in postParameters)
            {
                yield return param;
            }
        }

        protected void AddParameter(string key, object value)
        {
            // dont' allow null values
            if (value == null)
            {
                Singleton<Log>.instance.Warning("EPRequest: Attempting to add null value for key {0}", key);
                return;
            }

            // The "POST" key replaces the whole post dictionary instead of adding an entry. The
            // value must be a Dictionary<string, object>, or the cast throws InvalidCastException.
            if (key == PostDataKey)
            {
                postParameters = (Dictionary<string, object>) value;
            }
            else
            {
                // Unlike AddQueryParameter, this overwrites, so a subclass can replace a base
                // parameter such as "locale".
                parameters[key] = value;
            }
        }

        #endregion

        #region Response Handling

        private void VerifyCallbacks()
        {
            if (validatorCallback == null)
            {
                Singleton<Log>.instance.Warning("{0}: Command={1}, a validator callback is required for all requests. Using default, but you should consider passing in your own", Channel, commandName);
                // The default accepts any successful response. Payload is never null from
                // EPResponse's constructors.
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

        private void DefaultSuccessHandler(EPResponse response)
        {
            Singleton<Log>.instance.Channel(Channel, "Success: Command={0} returned error code={1}. No handler provided", commandName, response.errorCode);
        }

        private void DefaultFailureHandler(EPResponse response)
        {
            Singleton<Log>.instance.Channel(Channel, "Failure: Command={0} returned error code={1}. No handler provided", commandName, response.errorCode);
        }

        /// <summary>
        /// Check to make sure a response was successful, and the data dictionary exists.
        /// </summary>
        /// <returns>True if response was successful and the payload dictionary is valid, false else.</returns>
        public bool DefaultResponseValidator(EPResponse response)
        {
            return (response != null && response.wasSuccessful && null != response.payload);
        }

        #endregion

        protected override string BuildUrl()
        {
            var url = base.BuildUrl();

            // The signature is computed over the complete query URL, so it must be appended last.
            // Any parameter added after it would not be covered.
            return url + "&zsig=" + CasinoUtility.GetZsigForUrl(url);
        }
    }
}
