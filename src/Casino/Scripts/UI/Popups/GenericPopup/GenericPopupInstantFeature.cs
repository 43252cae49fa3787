/*
 * Fetches one popup feature's configuration from the server and passes the parsed result to
 * subscribers. The caller sets popupFeatureName, subscribes to the two events and calls
 * RetrieveGenericPopupData. PopupDataValidator is passed to Send for the response, a successful
 * response is parsed into GenericPopupData and raised through the success event, and a failed
 * request clears the stored data and raises the failure event.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker;


namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
    /// <summary>
    /// Allows the dynamic loading of GenericPopup data.
    /// Calls an AJAX request to retrieve genericPopup data.
    /// </summary>
    [CasinoFeature("feature.UnifiedClient.GenericPopupInstantFeature")]
    public class GenericPopupInstantFeature : InstantFeature
    {

        #region Delegates
        public delegate void GenericPopupDataRetrievalFailureHandler();
        public delegate void GenericPopupDataRetrievalSuccessHandler(GenericPopupData popupData);
        #endregion Delegates

        #region Instance variables
        public event GenericPopupDataRetrievalFailureHandler genericPopupOnDataLoadFailure;
        public event GenericPopupDataRetrievalSuccessHandler genericPopupOnDataLoadSuccess;
        /// <summary>
        /// Holds the last parsed result; null before any success and after a failure.
        /// </summary>
        protected GenericPopupData popupData;
        #endregion Instance variables
        #region constants
        public const string Name = "feature.UnifiedClient.GenericPopupInstantFeature";
        public const string Channel = "GenericPopup";
        //Response Key
        protected const string ResponseKey = "GenericPopupConfiguration";
        #endregion constants
        /// <summary>
        /// Must be set before RetrieveGenericPopupData is called.
        /// </summary>
        public string popupFeatureName = string.Empty;
        public GenericPopupInstantFeature()
        {
            popupData = null;
        }
        #region AJAX methods

        public void RetrieveGenericPopupData()
        {
            // With no name, nothing is sent and neither event is raised.
            if (popupFeatureName == string.Empty)
            {
                Singleton<Log>.instance.Error("Trying to get generic popup data with empty referrer");
                return;
            }
            GetConfigurationRequest request = new GetConfigurationRequest(popupFeatureName);
            request.Send(PopupDataValidator, OnPopupDataSuccess, OnPopupDataFailure);
        }

        protected virtual void OnPopupDataSuccess(AjaxResponse response)
        {
            // The validator passed to Send checks that this key is present.
            CheckableDictionary popupConfiguration = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ResponseKey);
            popupData = new GenericPopupData(popupConfiguration);
            InvokeOnDataLoadSuccess();
        }

        protected void InvokeOnDataLoadSuccess()
        {
            // Checked for null because raising an event that has no subscribers would throw.
            if(genericPopupOnDataLoadSuccess != null)
            {
                genericPopupOnDataLoadSuccess.Invoke( popupData);
            }
        }

        protected void OnPopupDataFailure(AjaxResponse response)
        {
            popupData = null;
            if (genericPopupOnDataLoadFailure != null)
            {
                genericPopupOnDataLoadFailure.Invoke();
            }
        }
        #endregion AJAX methods

        #region data validation

        /// <summary>
        /// Rejects responses that are unsuccessful, empty or missing the GenericPopupConfiguration
        /// key.
        /// </summary>
        protected virtual bool PopupDataValidator(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Singleton<Log>.instance.Channel(Channel, "Data returned from GetConfigurationRequest in GenericPopupInstantFeature is null or empty!  Response: " + response.ToString());
                return false;
            }

            if (!response.responseData.Contains(ResponseKey))
            {
                Singleton<Log>.instance.Channel(Channel, "Data is missing in GenericPopupResponseData, looking for key GenericPopupConfiguration");
                return false;
            }
            return true;
        }
        #endregion data validation
    }
}
