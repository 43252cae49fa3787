/*
 * Shows a popup whose text, image and up to two buttons come from a server configuration for a
 * named feature, and carries out the dismiss, chip grant and buy page actions those buttons hold.
 * InitializeFromData reads the feature name from the message payload and requests
 * GenericPopupInstantFeature from the feature framework. Once loaded, the feature is told the
 * name, gets this popup's two data handlers and is asked to fetch, and it calls FillPopupData back
 * with the parsed data. Until that callback accepts the data the popup stays inactive, and a
 * failure at any of these steps dismisses it. Clicks are tracked and then routed by action name,
 * and OnDestroy requests the feature again only to remove the handlers.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Message;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{

    /// <summary>
    /// popupId and triggerId arrive through IDelayDisplayRegistration and are sent back with the
    /// displayed and accepted registrations.
    /// </summary>
    public class GenericPopup : Popup, IDelayDisplayRegistration, IMessageInitializable
    {

        #region constants
        //Logging channel
        public const string Channel = "GenericPopup";
        //Keys
        protected const string PopupPayloadKey = "payload";
        /// <summary>
        /// Key in the message payload that holds the feature name.
        /// </summary>
        protected const string PopupFeatureKey = "feature";
        /// <summary>
        /// Response key read by OnValidateGrant for the amount granted.
        /// </summary>
        protected const string GrantAmountKey = "chipsAdded";
        /// <summary>
        /// Response key read by OnValidateGrant for whether the server granted chips.
        /// </summary>
        protected const string GrantSuccessKey = "didGrantChips";
        //Strings
        protected const string ChipGrantFailureKey = "genericpopup.chipgrant.failure";
        /// <summary>
        /// Localization key for the OK label used when the popup collapses to a single dismiss
        /// button.
        /// </summary>
        protected const string OkButtonKey = "genericpopup.button.ok";
        #endregion constants
        /// <summary>
        /// Stays 0 unless SetPopupId runs before FillPopupData sends the displayed registration.
        /// </summary>
        protected int popupId;
        /// <summary>
        /// Stays 0 unless SetTriggerId runs before FillPopupData sends the displayed registration.
        /// </summary>
        protected int triggerId;
        /// <summary>
        /// False until FillPopupData accepts valid data; OnDisplayed hides the popup while it is
        /// false.
        /// </summary>
        protected bool isInitialized;
        protected GenericPopupData popupData;
        /// <summary>
        /// Balance read just before a grant is applied, used as the starting value of the grant
        /// animation.
        /// </summary>
        protected long chipAmount;
        /// <summary>
        /// Written by OnValidateGrant from the grant response and read afterwards by
        /// OnGrantSuccess.
        /// </summary>
        protected long grantAmount;
        /// <summary>
        /// Feature name from the payload, passed to the instant feature and sent with the viewed
        /// and chip grant requests.
        /// </summary>
        protected string popupFeature = string.Empty;
        #region components
        [SerializeField, RequireField]
        protected GameObject button1;
        [SerializeField, RequireField]
        private GameObject button2;
        [SerializeField, RequireField]
        private GameObject cancelButton;

        [SerializeField, RequireField]
        private UILabel primaryLabel;
        [SerializeField, RequireField]
        private UILabel secondaryLabel;
        [SerializeField, RequireField]
        private UILabel tertiaryLabel;
        [SerializeField, RequireField]
        private UILabel legalLabel;
        [SerializeField, RequireField]
        private UIGrid buttonsGrid;

        [SerializeField, RequireField]
        private UILabel button1Label;
        [SerializeField, RequireField]
        private UILabel button2Label;
        [SerializeField, RequireField]
        private GameObject loadingSpinnerGameObject;

        [SerializeField, RequireField]
        private UIAnchor secondaryLabelAnchor;
        [SerializeField, RequireField]
        private UIAnchor tertiaryLabelAnchor;
        
        [SerializeField, RequireField]
        private StretchableTextureLoader textureLoader;

        /// <summary>
        /// Built once in FillPopupData; the grant path starts and stops it, so it must exist before
        /// any button is clicked.
        /// </summary>
        private LoadingSpinner loadingSpinner;
        #endregion components
        //Supported button actions
        public enum SupportedButtonAction
        {
            /// <summary>
            /// Button action strings in the configuration must match these member names exactly,
            /// because HandleButtonAction looks them up by name.
            /// </summary>
            dismiss = 0,
            chipGrant = 1,
            showBuyPage = 2
        }
        #region Unity messages
        protected override Wellezo.Casino.Unity.UI.Popups.PopupDisplayedEventArgs OnDisplayed()
        {
            // Display can come before the asynchronous data; hiding here keeps an empty popup off
            // screen until FillPopupData reactivates it.
            if(!isInitialized)
            {
                gameObject.SetActive(false);
            }
            // The spinner is shown only while a chip grant request is running.
            loadingSpinnerGameObject.SetActive(false);
            return Wellezo.Casino.Unity.UI.Popups.PopupDisplayedEventArgs.EmptyInstance;
        }
        protected override PopupDismissedEventArgs OnDismissed()
        {
            return new PopupDismissedEventArgs(-1, null);   
        }
        public override void OnDestroy()
        {
            //Spinner has been made
            if (loadingSpinner != null)
            {
                // Nulling after Dispose means a second call cannot dispose the same spinner again.
                loadingSpinner.Dispose();
                loadingSpinner = null;
            }

            // Requests the feature only to unsubscribe this popup's handlers, so later data loads
            // no longer call into this destroyed object; if the request fails, nothing is done.
            CasinoApp.instance.features.Request<GenericPopupInstantFeature>( OnGenericPopupFeatureLoadedForTeardown, OnGenericPopupFeatureFailedForTeardown, false);

            base.OnDestroy();
        }

        #endregion

        #region IMessageInitializable

        /// <summary>
        /// Data given to the popup from the unified design.
        /// This is utilized to parse what features need to associate with the generic popup
        /// </summary>
        /// <param name="data">Data.</param>
        public virtual bool InitializeFromData(CheckableDictionary data)
        {
            isInitialized = false;
            //Store the feature from the payload
            JSONDictionary payload = data.GetDictionaryCheckable<JSONDictionary>(PopupPayloadKey);
            //Ensuring no empty payload
            if(payload.Count == 0){
                Singleton<Log>.instance.Error("GenericPopupData.InitializeFromData: empty payload blob! Could not find an associated feature!");
                Dismiss();
                return false;
            }
            // A missing feature key leaves the name empty, and RetrieveGenericPopupData then sends
            // nothing.
            popupFeature = payload.GetString(PopupFeatureKey, string.Empty);
            Singleton<Log>.instance.Channel(Channel, "Feature={0} received from unifiedMessaging", new object[] { popupFeature });

            // The outcome arrives later through OnGenericPopupFeatureLoaded or
            // OnGenericPopupFeatureFailed; true means only that the request was started.
            CasinoApp.instance.features.Request<GenericPopupInstantFeature>( OnGenericPopupFeatureLoaded, OnGenericPopupFeatureFailed, false);
            return true;
        }
        #endregion

        #region IDelayDisplayRegistration

        public void SetPopupId(int popupId)
        {
            this.popupId = popupId;
        }

        public void SetTriggerId(int triggerId)
        {
            this.triggerId = triggerId;
        }

        #endregion

        #region FeatureHandling

        protected virtual void OnGenericPopupFeatureLoadedForTeardown(GenericPopupInstantFeature instantFeature)
        {
            instantFeature.genericPopupOnDataLoadFailure -= OnGenericDataPopulateFailure;
            instantFeature.genericPopupOnDataLoadSuccess -= FillPopupData;
        }
        private void OnGenericPopupFeatureFailedForTeardown()
        {
            //Do nothing in case in fact we cannot tear the feature down
        }
        protected virtual void OnGenericPopupFeatureLoaded(GenericPopupInstantFeature instantFeature)
        {

            // Must be set before RetrieveGenericPopupData, which sends this name and returns early
            // when it is empty.
            instantFeature.popupFeatureName = popupFeature;

            // Removing each handler before adding it keeps one subscription per handler even if
            // this runs more than once for the same popup, so FillPopupData runs only once per
            // response.
            instantFeature.genericPopupOnDataLoadFailure -= OnGenericDataPopulateFailure;
            instantFeature.genericPopupOnDataLoadFailure += OnGenericDataPopulateFailure;
            instantFeature.genericPopupOnDataLoadSuccess -= FillPopupData;
            instantFeature.genericPopupOnDataLoadSuccess += FillPopupData;

            //Make a call to fill in the popup data
            instantFeature.RetrieveGenericPopupData();
        }
        /// <summary>
        /// The feature could not be obtained, so no data will come and the popup closes.
        /// </summary>
        protected virtual void OnGenericPopupFeatureFailed(){
            Singleton<Log>.instance.Channel(Channel, "Generic Popup failed to stand up its Instant Feature!");
            Dismiss();
        }
        /// <summary>
        /// Raised by the instant feature when the configuration request fails; the popup closes.
        /// </summary>
        protected virtual void OnGenericDataPopulateFailure()
        {
            Singleton<Log>.instance.Error("Failed to get the data in OnGenericDataPopulateFailure");
            Dismiss();
        }
        #endregion
        #region UIHandling

        private bool IsPopupDataValid()
        {
            return (popupData != null) && (popupData.IsPopupDataValid());
        }
        /// <summary>
        /// Success handler raised by the instant feature; invalid data dismisses, otherwise the
        /// labels, image and buttons are filled before the popup is activated and reported as
        /// viewed and displayed.
        /// </summary>
        protected virtual void FillPopupData(GenericPopupData popupData)
        {
            this.popupData = popupData;
            if (!IsPopupDataValid())
            {
                Singleton<Log>.instance.Error("Data failed to validate in FillPopupData in GenericPopup.cs");
                Dismiss();
                return;
            }
            primaryLabel.text = this.popupData.primaryLabel;
            // The image loads asynchronously, and the popup is shown without waiting for it.
            textureLoader.RequestTextureAsync(this.popupData.imageUrl);

            FillSecondaryLabel();
            FillTertiaryLabel();
            FillLegalLabel();
            SetUIButtons();

            // Created only on the first fill, so filling again does not build a second spinner on
            // the same object.
            if (loadingSpinner == null)
            {
                loadingSpinner = new LoadingSpinner(loadingSpinnerGameObject);
            }

            isInitialized = true;
            // Reverses the deactivation done in OnDisplayed.
            base.gameObject.SetActive(true);
            // The viewed request's result only drives tracking; the displayed registration sends
            // popupId and triggerId with no callbacks.
            PopupViewedRequest request = new PopupViewedRequest(popupFeature);
            request.Send(request.DefaultResponseValidator, PopupViewedSuccess, PopupViewedFailure);
            RegisterPopupDisplayedRequest registerRequest = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Displayed);
            registerRequest.Send(registerRequest.DefaultResponseValidator, null, null);
        }

        private void PopupViewedSuccess(AjaxResponse response)
        {
            // Counted as a view only after the server confirms the viewed request.
            TrackAction(ZTrackConst.Genus.view.ToString());
        }

        private void PopupViewedFailure(AjaxResponse response)
        {
            TrackAction(ZTrackConst.Genus.failure.ToString());
            Singleton<Log>.instance.Error("Failed to increment the popup viewed in PopupViewedFailure in GenericPopup.cs");
        }
        private void FillSecondaryLabel()
        {
            // Secondary, tertiary and legal labels follow the same rule: empty text disables the
            // label instead of showing a blank one, and only the first two have an anchor to set.
            if(popupData.secondaryLabel == string.Empty)
            {
                secondaryLabel.enabled = false;
                return;
            }
            secondaryLabel.text = popupData.secondaryLabel;
            this.secondaryLabelAnchor.runOnlyOnce = true;
        }

        private void FillTertiaryLabel()
        {
            if (popupData.tertiaryLabel == string.Empty)
            {
                tertiaryLabel.enabled = false;
                return;
            }
            tertiaryLabel.text = popupData.tertiaryLabel;
            this.tertiaryLabelAnchor.runOnlyOnce = true;
        }

        private void FillLegalLabel()
        {
            if(popupData.legalLabel == string.Empty)
            {
                legalLabel.enabled = false;
                return;
            }
            legalLabel.text = popupData.legalLabel;
        }

        private void SetUIButtons()
        {
            // Both buttons are hidden first, so a button whose label or action is empty stays
            // hidden; for example, a label with an empty action leaves that button off.
            cancelButton.SetActive(popupData.showCancelButton);
            button1.SetActive(false);
            button2.SetActive(false);
            if (popupData.IsButton1DataValid())
            {
                button1.SetActive(true);
                button1Label.text = popupData.button1Label;
            }
            if(popupData.IsButton2DataValid())
            {
                button2.SetActive(true);
                button2Label.text = popupData.button2Label;
            }
            // Repositions after the visibility changes so the grid lays out only the buttons now
            // active.
            buttonsGrid.Reposition();
        }

        #endregion UIHandling

        #region grantChipsActions

        /// <summary>
        /// Reached only from a button click after FillPopupData, which created the spinner started
        /// here.
        /// </summary>
        private void GrantChipsActionReceived()
        {
            loadingSpinnerGameObject.SetActive(true);
            loadingSpinner.Start();
            ChipGrantRequest request = new ChipGrantRequest(popupFeature);
            // OnValidateGrant checks the response and stores grantAmount, which OnGrantSuccess
            // then reads.
            request.Send(OnValidateGrant, OnGrantSuccess, OnGrantFailure);

        }

        /// <summary>
        /// Without a user or poker user data the grant is handled as failed; otherwise the local
        /// balance rises by grantAmount, e.g. totalChips 1000 and grantAmount 500 give chipAmount
        /// 1000 and totalChips 1500, and the animation, if that component is present, starts at
        /// 1000 and adds 500.
        /// </summary>
        protected virtual void OnGrantSuccess(AjaxResponse response)
        {
            // Stopped before the checks so the spinner goes off whether or not the user data is
            // usable.
            StopLoadingSpinner();
            User user = CasinoApp.instance.user;
            if (user == null)
            {
                Singleton<Log>.instance.Error("User was null inside OnGrantSuccess in GenericPopup.cs!");
                HandleGrantFailure();
                return;
            }
            PokerUserData userData = user.userData as PokerUserData;
            if (userData == null)
            {
                Singleton<Log>.instance.Error("PokerUserData was null inside OnGrantSuccess in GenericPopup.cs!");
                HandleGrantFailure();
                return;
            }

            // Tracked with the amount stored by the validator, before the balance is changed.
            TrackAction(ZTrackConst.Genus.success.ToString(), ZTrackConst.Class.grant_success.ToString(), grantAmount);
            chipAmount = userData.totalChips;
            userData.totalChips = chipAmount + grantAmount;
            ChipGrantAnimation chipGranter = gameObject.GetComponent<ChipGrantAnimation>();
            if (chipGranter != null)
            {
                chipGranter.StartAnimation(chipAmount, grantAmount);
            }
            RegisterPopupDisplayedRequest registerRequest = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
            // The popup is registered as accepted only after a grant has been applied.
            registerRequest.Send();
        }

        /// <summary>
        /// didGrantChips must be true and chipsAdded present and non-negative; a missing chipsAdded
        /// reads as -1 and fails, while 0 passes.
        /// </summary>
        private bool OnValidateGrant(AjaxResponse response)
        {
            bool success = response.responseData.GetBool(GrantSuccessKey, false); 
            if (success == false) 
            {
                Singleton<Log>.instance.Error("GenericPopup: Grant failed to succeed in OnGrantSuccess in GenericPopup.cs");
                return false;
            }
            grantAmount = response.responseData.GetLong(GrantAmountKey, -1);
            if (grantAmount < 0)
            {
                Singleton<Log>.instance.Error("GrantAmount={0} received is less than 0 in GenericPopup.cs", new object[] { grantAmount });
                return false;
            }  
            return true;
        }

        protected virtual void OnGrantFailure(AjaxResponse response)
        {
            Singleton<Log>.instance.Error("GenericPopup: Grant failed to succeed in OnGrantFailure");
            StopLoadingSpinner();
            HandleGrantFailure();
        }
        /// <summary>
        /// Replaces the secondary text with the localized failure message and leaves one OK button
        /// that dismisses.
        /// </summary>
        private void HandleGrantFailure()
        {
            TrackAction(ZTrackConst.Genus.failure.ToString(), ZTrackConst.Class.grant_failure.ToString());
            secondaryLabel.text = ChipGrantFailureKey.ZLocalize();
            SetOneButtonDismiss();
        }
        protected void StopLoadingSpinner()
        {
            loadingSpinnerGameObject.SetActive(false);
            loadingSpinner.Stop();
        }

        private void SetOneButtonDismiss()
        {
            button1.SetActive(false);
            button2.SetActive(false);
            button1Label.text = OkButtonKey.ZLocalize();
            // Overwriting the configured action makes the next button 1 click dismiss instead of
            // sending another grant.
            popupData.button1Action = SupportedButtonAction.dismiss.ToString();
            button1.SetActive(true);
            buttonsGrid.Reposition();
        }
        #endregion grantChipsActions		

        #region openBuyPageAction

        private void OpenBuyPage()
        {
            // Tells the router the request comes from this popup, opens the buy page and then
            // closes the popup.
            System.Collections.Generic.Dictionary<string, object> buyPageParams = new System.Collections.Generic.Dictionary<string, object>();
            buyPageParams.Add("destinationRequestor", "generic_popup");
            Singleton<PokerRouter>.instance.RequestDestination("BuyPage", new CheckableDictionary(buyPageParams));
            Dismiss();
        }



        #endregion openBuyPageAction
        #region ButtonActions

        /// <summary>
        /// Handles the button action.
        /// Given the buttonAction type, throw it to the respective function to be handled.
        /// </summary>
        /// <param name="buttonAction">Button action.</param>
        private void HandleButtonAction(string buttonAction)
        {
            // Names are matched against SupportedButtonAction by exact, case-sensitive name; an
            // unknown action is logged and the click does nothing more.
            if (!Enum.IsDefined(typeof(SupportedButtonAction), buttonAction))
            {
                Singleton<Log>.instance.Error("Invalid action={0} sent down to the client in genericPopup ", new object[] { buttonAction });
                return;
            }
            // Parse is reached only for names IsDefined has accepted.
            SupportedButtonAction eAction = (SupportedButtonAction)Enum.Parse(typeof(SupportedButtonAction), buttonAction);
            switch (eAction)
            {
                case SupportedButtonAction.chipGrant:
                    Singleton<Log>.instance.Channel(Channel, "Chip grant action click");
                    GrantChipsActionReceived();
                    break;
                case SupportedButtonAction.showBuyPage:
                    Singleton<Log>.instance.Channel(Channel, "Open buy page action click");
                    OpenBuyPage();
                    break;
                case SupportedButtonAction.dismiss:
                default:
                    Singleton<Log>.instance.Channel(Channel, "Dismissing the popup");
                    Dismiss();
                    break;
            }
        }

        //UIButton Action registed directly in the prefab
        //Change the method name if the callback structure is changed!!
        public virtual void OnButton1Clicked()
        {
            // The raw action string is tracked before it is checked, so unknown actions are
            // counted too.
            TrackAction(ZTrackConst.Genus.click.ToString(), popupData.button1Action);
            HandleButtonAction(popupData.button1Action);            
        }

        public virtual void OnButton2Clicked()
        {
            TrackAction(ZTrackConst.Genus.click.ToString(), popupData.button2Action);
            HandleButtonAction(popupData.button2Action);            
        }

        public virtual void AutoDismiss()
        {
            // Tracked as an automatic close rather than a click before dismissing.
            TrackAction(ZTrackConst.Genus.auto_close.ToString());
            Dismiss();
        }
        #endregion

        #region Tracking
        //really basic tracking
        protected void TrackAction( string action, string buttonAction = null, long chipGrant = 0)
        {
            //assume NA is referrer, if popupdata available then use that as referrer
            string referrer = "NA";
            // The referrer comes from the configuration once data has loaded, else NA; chipGrant
            // stays 0 except on grant success.
            if (null != popupData)
            {
                referrer = popupData.referrer;
            }
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTrackConst.Counter.generic_popup.ToString(), chipGrant.ToString(), referrer, ZTrackUtil.CurrentLocation(), buttonAction, DeviceInfo.currentDevice.appVersion.ToString(), action);
        }
        #endregion Tracking
    }
}
