/*
 * Runs an age gate popup that is driven by a PlayMaker state machine (`fsm`). On Start it requests
 * a feature that reports whether the user was earlier marked as under age. That response and the
 * base popup's initialization can finish in either order, so the `initialized` and
 * `shouldSendMessageOnInitialize` flags let whichever finishes second send the first FSM event,
 * locked or unlocked. When the confirm button is released, the age shown in the label is parsed
 * and compared with a lever-configured minimum. A lower age moves the FSM to an "are you sure"
 * step; otherwise the age is accepted, and the messaging manager may be asked to queue the
 * post-authentication popup before dismissing. Most steps append a ZTrack flow counter under the
 * age_verification kingdom.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Casino.RequestThrottling;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Messaging;

using System.Linq;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Casino.Scripts.UI.Popups
{
    public class GoogleAgeVerifyPopup : BaseMessagingPopup
    {
        [SerializeField] public GameObject confirmButton;
        [SerializeField] public UILabel ageDisplay;
        [SerializeField] public UILabel sureMainBodyLabel;
        [SerializeField] public UILabel sureConfirmButtonLabel;

        [SerializeField] public GameObject loadingSpinner;
		
		/// <summary>
		/// This is the age label's text before the user picks an age, and OnCategoryListSelected
		/// treats any other text as a valid pick.
		/// </summary>
		protected const string EmptyDropDownValue = "Please enter your age";
        protected const int DefaultMinimumAge = 18;
        /// <summary>
        /// When no FTUE progress is stored, this -1 is read, which is at or below
        /// MaximumFtueProgressValue (0), so OnAgeEntrySuccess still requests the messaging manager.
        /// </summary>
        private const int DefaultProgressValue = -1;
        private const int MaximumFtueProgressValue = 0;

        /// <summary>
        /// This lever key is read in OnConfirmPressed, and DefaultMinimumAge (18) is used when the
        /// lever gives no value.
        /// </summary>
        protected const string MinimumAgeString = "feature.UnifiedClient.GoogleMinimumAge";

        protected const string AgePlaceholderString = "<val>";
        protected const string FtueProgressKey = "ftueProgressKey";
        /// <summary>
        /// OnCategoryListSelected restores these templates before each pick, so the `&lt;val&gt;`
        /// placeholder is present again for the next rejection to fill in.
        /// </summary>
        protected const string FullAgeConfirmDefaultString = "Please confirm that you're <val> years old.";
        protected const string FullButtonConfirmDefaultString = "Yes, I'm <val>.";

        protected bool initialized;
        protected bool hasTriedToClickAgeOnce;

        /// <summary>
        /// The unlocked event lets the user choose an age; the locked event is sent when the server
        /// reports an earlier under-age confirmation, or right after the user confirms being under
        /// age.
        /// </summary>
        public const string ProcessedGoogleAgeVerifyAjaxUnlockedEvent = "ProcessedGoogleAgeAJAXUnlocked";
        public const string ProcessedGoogleAgeVerifyAjaxLockedEvent = "ProcessedGoogleAgeAJAXLocked";

        public const string GoogleAgeUserSelectedValidInput = "GoogleAgeUserSelectedValid";
        public const string GoogleAgeUserSelectedInvalidInput = "GoogleAgeUserSelectedInvalid";
        public const string GoogleAgeSelectionAccepted = "GoogleAgeAccepted";
        public const string GoogleAgeSelectionRejected = "GoogleAgeRejected";

        private const string ZtrackCounterFlow = "flow";
        private const string ZtrackKingdom = "age_verification";
        private const string ZtrackGenusView = "view";
        private const string ZtrackGenusClick = "click";
        private const string ZtrackPhylumInitial = "initial";
        private const string ZtrackPhylumRetry = "retry";
        private const string ZtrackPhylumSorry = "sorry";
        private const string ZtrackPhylumFail = "fail";
        
        /// <summary>
        /// This flag is set when the under-age response arrives before OnInitializeFinished, and
        /// `delayedIsKeySet` keeps that response until the FSM event can be sent.
        /// </summary>
        protected bool shouldSendMessageOnInitialize;
        protected bool delayedIsKeySet;

        public override void Start()
        {
            base.Start();
            // The answer arrives in OnGetResponse, which may run before or after
            // OnInitializeFinished.
            CasinoApp.instance.features.Request<GoogleGetUserConfirmedUnderAge>(OnGetResponse);
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            // The handler is detached so the listener does not keep calling into the destroyed
            // popup.
            if (confirmButton != null)
            {
                 UIEventListener.Get(confirmButton).onPress -= OnConfirmPressed;
            }
        }

        public override bool IsBlocking ()
        {
            return true;
        }

        protected override void OnInitializeFailed()
        {
            base.OnInitializeFailed();
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, ZtrackPhylumInitial, null, null, ZtrackPhylumFail);
        }

        protected override void OnInitializeFinished(CheckableDictionary data)
        {
            if (confirmButton != null)
            {
                // Removing the handler before adding it keeps exactly one subscription if
                // initialization finishes more than once.
                UIEventListener.Get(confirmButton).onPress -= OnConfirmPressed;
                UIEventListener.Get(confirmButton).onPress += OnConfirmPressed;
            }
            
            initialized = true;
            // If the under-age response already arrived, the deferred first FSM event is sent now.
            if (shouldSendMessageOnInitialize)
            {
                HandleInitialFiniteStateMachineTransition();
            }
        }

        /// <summary>
        /// Left empty, so a dismiss button does nothing and the popup closes only through the
        /// accept or messaging-manager paths below.
        /// </summary>
        protected override void OnDismissAction(GameObject button)
        {

        }
        
        protected void OnConfirmPressed(GameObject button, bool isDown)
        {
            // The click acts only on release (`isDown` false) and is ignored when the button is
            // inactive or the age label is missing.
            if (!button.activeSelf || isDown || ageDisplay == null)
            {
                return;
            }

            string phylum = ZtrackPhylumInitial;
            // The flag is set only after an age parses, so a click on the placeholder does not
            // turn later clicks into retries.
            if (hasTriedToClickAgeOnce)
            {
                phylum = ZtrackPhylumRetry;
            }    

            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, phylum, null, ageDisplay.text, ZtrackGenusClick);           
            
            //remove '<' and '+' from age string to convert to viable int
            var ageString = ageDisplay.text;
            // Stripping these characters turns label text such as "18+" into 18 and "<13" into 13.
            ageString = ageString.Replace("+", string.Empty);
            ageString = ageString.Replace("<", string.Empty);
            
            var result = 0;
            int.TryParse(ageString, out result);
            
            // Unparseable text, such as the placeholder, leaves `result` at 0 and the method
            // returns here, after the click was already tracked.
            if (result == 0)
            {
                return;
            }

            // TryParse already succeeded above, so this conversion gives the same value as
            // `result`.
            int ageEntered = System.Convert.ToInt32(ageString);
            int minAgeLeverValue = CasinoApp.instance.levers.Get<int>(MinimumAgeString, DefaultMinimumAge);
            hasTriedToClickAgeOnce = true;

            // fail UFU
            if (ageEntered < minAgeLeverValue)
            {
                // For example, with the lever at 18, "<13" parses to 13, which is below 18, so the
                // FSM goes to the confirmation step and both labels show "<13" in place of
                // `<val>`.
                fsm.Fsm.Event(GoogleAgeSelectionRejected);

                sureMainBodyLabel.text = sureMainBodyLabel.text.Replace(AgePlaceholderString, ageDisplay.text);
                sureConfirmButtonLabel.text = sureConfirmButtonLabel.text.Replace(AgePlaceholderString, ageDisplay.text);

            }
            else //user succeeded UFU
            {
                OnAgeEntrySuccess(ageString); 
            }
        }
        
        private void OnGetResponse(GoogleGetUserConfirmedUnderAge checkAge)
        {
            // True means the user was earlier recorded as having confirmed being under age.
            delayedIsKeySet = checkAge.GetKeyIsSet();
            
            if (initialized)
            {
                HandleInitialFiniteStateMachineTransition();
            }
            else
            {
                shouldSendMessageOnInitialize = true;
            }
        }

        private void HandleInitialFiniteStateMachineTransition()
        {
            var phylum = ZtrackPhylumInitial;
            var sendEvent = ProcessedGoogleAgeVerifyAjaxUnlockedEvent;
            // A user already marked as under age goes straight to the locked state and is tracked
            // as "sorry" instead of "initial".
            if (delayedIsKeySet)
            {                       
                phylum = ZtrackPhylumSorry;
                sendEvent = ProcessedGoogleAgeVerifyAjaxLockedEvent;
            }
            
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, phylum, null, null, ZtrackGenusView);
            fsm.Fsm.Event(sendEvent);
        }

        private void OnSetMemcacheKey()
        {
            // This is the failure callback of the set request in OnAreYouSureSubmit; it logs an
            // error and tracks a fail flow.
            Singleton<Log>.instance.Error("Could not instantiate feature={0} in GoogleAgeVerifyPopup.OnSetMemcacheKey", new object[] { "GoogleSetUserConfirmedUnderAge" });
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, ZtrackPhylumInitial, null, null, ZtrackPhylumFail);
        }
        
        public void OnAreYouSureSubmit()
        {
            // Only a failure callback is passed, so success needs no handling here.
            CasinoApp.instance.features.Request<GoogleSetUserConfirmedUnderAge>(null, OnSetMemcacheKey);

            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, ZtrackPhylumInitial, null, ageDisplay.text, ZtrackGenusClick);
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, ZtrackPhylumSorry, null, null, ZtrackGenusView);
            
            // The FSM locks at once and does not wait for the server request to finish.
            fsm.Fsm.Event(ProcessedGoogleAgeVerifyAjaxLockedEvent);
        }

        public void OnClickGoBackFromAreYouSure()
        {
            // This only tracks the return to the retry view; the FSM transition itself is left to
            // PlayMaker.
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, ZtrackPhylumRetry, null, ageDisplay.text, ZtrackGenusView);
        }

        public void OnCategoryListSelected()
        {
            var text = GoogleAgeUserSelectedInvalidInput;
            
            // A missing label counts as an invalid pick, just like the untouched placeholder.
            if (ageDisplay != null && ageDisplay.text != EmptyDropDownValue)
            {
                text = GoogleAgeUserSelectedValidInput;
            }

            // The `<val>` templates are restored so that a later rejection can fill in the new
            // age.
            sureMainBodyLabel.text = FullAgeConfirmDefaultString;
            sureConfirmButtonLabel.text = FullButtonConfirmDefaultString;

            fsm.Fsm.Event(text);
        }

        //user succeeded in verifying age, send user off to start flow for auth
        private void OnAgeEntrySuccess(string ageEntered)
        {
            // the only way to exit the popup is by pressing the success button, send event to playmaker
            fsm.Fsm.Event(GoogleAgeSelectionAccepted);

            //make sure we get popped in the lobby from triggers
            RegisterPopupOnAccept();

            // Only when stored progress is 0 or below (or absent, which reads as -1) is the
            // messaging manager requested and the spinner shown.
            int ftueValue = LocalStorage.instance.GetInt(FtueProgressKey, DefaultProgressValue);
            if (ftueValue <= MaximumFtueProgressValue)
            {
                // The popup stays open until one of these callbacks dismisses it.
                CasinoApp.instance.features.Request<AjaxMessagingManager>(OnMessagingManagerInitialized, OnMessagingManagerFailed);

                if(loadingSpinner == null)
                {
                    return;
                }

                loadingSpinner.SetActive(true);
            }
        }

        //wait for this manager to be initialized before doing anything, it has our rewards in it
        private void OnMessagingManagerInitialized(AjaxMessagingManager messageManager)
        {
            User user = CasinoApp.instance.user;
            // If the throttler refuses or there is no user, no trigger is sent, but the popup is
            // still dismissed below.
            if (Singleton<RequestThrottler>.instance.AllowAnotherAuthenticationPopup() && user != null)
            {
                // The stored progress is read (0 if absent) and temporarily set to 1 while the
                // trigger is requested, then restored; for example, a stored -1 becomes 1 and goes
                // back to -1.
                int ftueProgress = LocalStorage.instance.GetInt(FtueProgressKey, MaximumFtueProgressValue);
                LocalStorage.instance.SetInt(FtueProgressKey, (MaximumFtueProgressValue + 1));

                // The trigger describes an authentication-complete move from LoginScreen to
                // LobbyScreen, which the manager uses to pick a popup to show.
                MessagingTrigger messagingTrigger = new MessagingTrigger(MessagingTrigger.TriggerType.AuthenticationComplete, false, "any", "any", "none");
                messagingTrigger.originScene = "LoginScreen";
                messagingTrigger.destinationScene = "LobbyScreen";

                messageManager.RequestPopupFromTrigger(messagingTrigger);

                //revert back since foundation takes a little bit to set the rewards up properly
                LocalStorage.instance.SetInt(FtueProgressKey, ftueProgress);
            }

            // Dismissal happens whether or not a trigger was sent.
            Dismiss();
        }

        private void OnMessagingManagerFailed()
        {
            // A failed manager request closes the popup without queuing any post-authentication
            // popup.
            Dismiss();
        }
    }
}
