/*
 * Shows a loyalty tier-up popup, or its first-time variant, from a server payload.
 * InitializeFromData validates the payload into fields and requests the loyalty feature. Once the
 * feature loads, the popup fades in and steps through states: Ftue waits for a button press and
 * then goes to FtueToIntro, while Intro starts at once. Both intro paths load pooled gem prefabs
 * into two anchors and play knock animations one tier at a time until the current tier is reached,
 * then switch to the main content. Shared fields hold the tier indexes, gem-load flags, the
 * animation tier and the alternating direction. Every step reports tracking under a kingdom chosen
 * by the FTUE flag.
 */
#define CASINO_LOG

#region Using Directives

using System;

using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Message;
using Wellezo.Poker.Unity.Loyalty.VipHub;

#endregion

namespace Wellezo.Poker.UI.Popups
{
    public class LoyaltyTierUpPopup : Popup, IDelayDisplayRegistration, IMessageInitializable
    {
        /// <summary>
        /// Ftue and Intro are entry states after the fade-in. FtueToIntro follows the FTUE button,
        /// and IntroToMain is the final content reached after the gem animations or a gem-load
        /// failure.
        /// </summary>
        private enum PopupStates
        {
            Ftue,
            Intro,
            FtueToIntro,
            IntroToMain
        }

        /// <summary>
        /// Used in every error message here to identify the popup.
        /// </summary>
        public const string Channel = "LoyaltyTierUpPopup";
        private const string LoyaltyPopupName = "LoyaltyHub";
        /// <summary>
        /// Assigned to the hub popup's source when it is opened from the main button.
        /// </summary>
        public const string LotyaltyHubPopupSource = "LoyaltyTierUpPopup";

        #region Analytics

        //ZTrack
        private const string FtueKingdom = "ftue_popup";
        private const string TierUpKingdom = "tierup_popup";

        #endregion

        #region Popup Data Keys

        /// <summary>
        /// The top-level payload holds a nested dictionary under this key. The flag, tier indexes
        /// and section keys below are read from that nested dictionary, and the title, label and
        /// button keys from each section.
        /// </summary>
        private const string PopupPayloadKey = "payload";
        private const string IsFtuePopupKey = "isFtuePopup";
        private const string FtueDataKey = "ftue";
        private const string PreviousTierIndexKey = "previousTierIndex";
        private const string CurrentTierIndexKey = "currentTierIndex";
        private const string IntroDataKey = "popupIntro";
        private const string MainContentDataKey = "main";
        private const string TitleKey = "title";
        private const string LowerLabelKey = "lowerLabel";
        private const string UpperLabelKey = "upperLabel";
        private const string ButtonTextKey = "buttonText";

        #endregion

        #region Animations

        /// <summary>
        /// These must match clip names on popupAnimation, since they are both played and looked up
        /// by index to wait for completion.
        /// </summary>
        private const string FadeInAnimation = "PopUpParentSlideIn";
        private const string FadeOutAnimation = "PopUpParentSlideOut";
        private const string FtueInAnimation = "PopUpFTUE";
        private const string IntroInAnimation = "PopUpToIntro";
        private const string FtueToIntroAnimation = "PopUpFTUEToIntro";
        private const string IntroToMainAnimation = "PopUpIntroToMain";
        private const string GemKnockingAnimation = "LoyaltyTierUpBump";
        private const string GemKnockingAnimationReverse = "LoyaltyTierUpBumpReverse";

        #endregion

        /// <summary>
        /// Set to FtueKingdom or TierUpKingdom during payload validation; reports sent before that
        /// carry whatever value it held.
        /// </summary>
        private string kingdom;
        /// <summary>
        /// The popup and trigger ids are only echoed back in the accepted and displayed requests,
        /// so the setters must be called before those requests go out.
        /// </summary>
        private int popupId;
        private int triggerId;

        /// <summary>
        /// Stays false until the feature has loaded and PopulatePopup runs; OnDisplayed hides the
        /// object while it is false.
        /// </summary>
        private bool isInitialized;
        private const int InvalidIndex = -1;

        /// <summary>
        /// Captured from icGemB at Start; an anchor is moved back here before a new gem is loaded
        /// into it.
        /// </summary>
        private Vector3 offPopupGemPosition;

        /// <summary>
        /// Both flags must be true before a gem animation plays. When only one gem is needed, gem
        /// A's flag is preset.
        /// </summary>
        private bool isGemALoaded = false;
        private bool isGemBLoaded = false;

        /// <summary>
        /// Tier index of the most recently requested gem. It advances from previousTierIndex + 1 up
        /// to currentTierIndex.
        /// </summary>
        private int currentAnimationTierIndex;

        /// <summary>
        /// Applied to every loaded gem instance, along with the layer below.
        /// </summary>
        [RequireField]
        [SerializeField] private Vector3 scaleForGems = new Vector3(2, 2, 2);
        [SerializeField] private string layerForGems = "3dLoyaltyGems";

        /// <summary>
        /// Delay handed to InvokeAfterDelay after the last gem animation, before the main content
        /// is shown.
        /// </summary>
        private const int TimeToWaitOnIntroContent = 3000;

        //initialized from data
        private bool isFtuePopup;
        /// <summary>
        /// Each section dictionary is filled only by ValidatePayloadData; ftueData stays unset for
        /// non-FTUE payloads.
        /// </summary>
        private CheckableDictionary ftueData;
        private CheckableDictionary introData;
        private CheckableDictionary mainData;

        /// <summary>
        /// InvalidIndex doubles as the "missing" result of GetInt, so a payload that sends -1 is
        /// rejected like one with no index.
        /// </summary>
        private int previousTierIndex = InvalidIndex;
        private int currentTierIndex = InvalidIndex;

        //show the gem animation 1st, 3rd, 5th etc time
        private bool shouldPlayGemKnockingAnimation = true;

        //popup contents
        [RequireField]
        [SerializeField] private UIButton cancelButton;
        [RequireField]
        [SerializeField] private UILabel ftueTitle;
        [RequireField]
        [SerializeField] private UILabel ftueLowerLabel;
        [RequireField]
        [SerializeField] private UILabel ftueButtonLabel;

        #region IC Labels & Gems

        [RequireField]
        [SerializeField] private UILabel icTitle;
        [RequireField]
        [SerializeField] private UILabel icUpperLabel;
        [RequireField]
        [SerializeField] private UILabel icLowerLabel;

        /// <summary>
        /// The two anchors that pooled gem instances are parented under; the knock animations move
        /// these anchors.
        /// </summary>
        [RequireField]
        [SerializeField] private GameObject icGemA;
        [RequireField]
        [SerializeField] private GameObject icGemB;

        #endregion

        #region Main Labels & Gems

        [RequireField]
        [SerializeField] private UILabel mcTitle;
        [RequireField]
        [SerializeField] private UILabel mcUpperLabel;
        [RequireField]
        [SerializeField] private UILabel mcLowerLabel;
        [RequireField]
        [SerializeField] private UILabel mcButtonLabel;

        #endregion

        private PopupStates currentPopupState;
        /// <summary>
        /// Starts as an empty cancelable so OnDestroy can cancel it even if no feature request was
        /// ever made.
        /// </summary>
        private ICancelable loyaltyFeatureRequest = EmptyCancelable.Instance;

        public override void Start()
        {
            // Captures gem B's position before base.Start runs.
            offPopupGemPosition = icGemB.transform.position;
            base.Start();
        }

        /// <summary>
        /// Drops pending pool requests and the feature request so their callbacks don't reach a
        /// destroyed popup. The pool manager is checked first because it may already be gone during
        /// teardown.
        /// </summary>
        public override void OnDestroy()
        {
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            loyaltyFeatureRequest.Cancel();
            base.OnDestroy();
        }

        /// <summary>
        /// If the popup system displays this before the loyalty feature has loaded, the object is
        /// hidden until PopulatePopup re-enables it.
        /// </summary>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            if (!isInitialized)
            {
                gameObject.SetActive(false);
            }

            return PopupDisplayedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// Reports a close event each time the popup is dismissed.
        /// </summary>
        protected override PopupDismissedEventArgs OnDismissed()
        {
            TrackPopupAction(ZTrackConst.Genus.close.ToString());
            return new PopupDismissedEventArgs(-2, (GameObject) null);
        }

        public void SetPopupId(int popupId)
        {
            this.popupId = popupId;
        }

        public void SetTriggerId(int triggerId)
        {
            this.triggerId = triggerId;
        }
        
        /// <summary>
        /// Returns true only once the feature request has been issued; the popup appears later, in
        /// the feature callback. Each failure path tracks and logs an error, dismisses, and returns
        /// false. The animation component is checked first because every state depends on it.
        /// </summary>
        public bool InitializeFromData(CheckableDictionary payloadData)
        {
            if (popupAnimation == null)
            {
                string error = string.Format("Popupanimation component not set on LoyaltyTierUpPopup. Can't play any animations! Users won't see the popup. Please set the anim component and set its redrence in unity.");
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                Dismiss();
                return false;
            }

            // Reset so a re-initialised popup stays hidden until its feature load completes again.
            isInitialized = false;

            if (payloadData == null)
            {
                string error = string.Format("Popup={0}. PayloadData was null. Please check payload data on the backend.", Channel);
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                Dismiss();
                return false;
            }
            
            JSONDictionary popupData = payloadData.GetDictionaryCheckable<JSONDictionary>(PopupPayloadKey);

            if (popupData.Count == 0)
            {
                string error = string.Format("Popup={0}. InitializeFromData: empty payload blob in popup!", Channel);
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                Dismiss();
                return false;
            }

            // ValidatePayloadData also stores the parsed tier indexes and sections in fields as a
            // side effect.
            bool validData = ValidatePayloadData(popupData);

            if (!validData)
            {
                string error = string.Format("Popup={0}. Failed to validate payload data={1} in TierUpPopup. We wont show the popup. Please check the data passed down to the client", Channel, payloadData.ToString());
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                Dismiss();
                return false;
            }

            // The returned request is kept so OnDestroy can cancel it.
            loyaltyFeatureRequest = CasinoApp.instance.features.Request<LoyaltyFeature>(OnLoyaltyFeatureLoaded, OnLoyaltyFeatureFailed);
            
            return true;
        }

        /// <summary>
        /// Sets the FTUE flag, kingdom, indexes and sections from the nested payload. FTUE payloads
        /// also need a ftue section. Every payload needs both indexes plus intro and main sections.
        /// Non-FTUE payloads must strictly increase the tier: previous 2 and current 2 passes for
        /// FTUE but fails for a tier-up. Only the missing-FTUE branch dismisses here; the other
        /// failures leave that to the caller.
        /// </summary>
        private bool ValidatePayloadData(CheckableDictionary payloadData)
        {
            isFtuePopup = payloadData.GetBool(IsFtuePopupKey, false);

            if (isFtuePopup)
            {
                //SetKingdom(tracking requests) based on ftue or intrin the tier up popup
                kingdom = FtueKingdom;
                ftueData = payloadData.GetDictionaryCheckable<CheckableDictionary>(FtueDataKey, null);
                if (ftueData == null)
                {
                    string error = string.Format("Popup={0}. Missing FTUE data={1} required to show the FTUE. Popup won't be shown to the user.", Channel, payloadData.ToString());
                    TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                    Singleton<Log>.instance.Error(error);
                    Dismiss();
                    return false;
                }
            }
            else
            {
                kingdom = TierUpKingdom;
            }

            // Reading the indexes after the kingdom is set means tracking on the failures below
            // already carries the right kingdom.
            previousTierIndex = payloadData.GetInt(PreviousTierIndexKey, InvalidIndex);
            currentTierIndex = payloadData.GetInt(CurrentTierIndexKey, InvalidIndex);

            introData = payloadData.GetDictionaryCheckable<CheckableDictionary>(IntroDataKey, null);
            mainData = payloadData.GetDictionaryCheckable<CheckableDictionary>(MainContentDataKey, null);

            //make sure we have a valid data for the tags we will work with
            if (previousTierIndex == InvalidIndex || currentTierIndex == InvalidIndex || introData == null || mainData == null)
            {
                string error = string.Format("Popup={0}. Missing content data={1} required to show TierUpPopup. You need the following= PreviousTierIndex, CurrentTierIndex, IntroData and MainData. Popup won't be shown to the user.", Channel, payloadData.ToString());
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                return false;
            }

            //make sure the payload has received the correct tier indexes
            if (!isFtuePopup && previousTierIndex >= currentTierIndex)
            {
                string error = string.Format("Popup={0} is tier up popup but previous tier index is same or greater than current tier index. Please check the backend for any errors. payloadData={1}. Popup won't be shown to the user.", Channel, payloadData.ToString());
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The argument is unused; the gem step later reads the cached feature instead.
        /// </summary>
        private void OnLoyaltyFeatureLoaded(LoyaltyFeature loyaltyFeature)
        {
            PopulatePopup();
        }

        private void OnLoyaltyFeatureFailed()
        {
            string error = string.Format("Popup={0}. Failed to load loyalty feature successfuly. Popup won't be shown to the user", Channel);
            TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
            Singleton<Log>.instance.Error(error);
            Dismiss();
        }

        /// <summary>
        /// Marks the popup initialised, tracks the view and shows it. It then defers the first
        /// content state until the fade-in clip has finished.
        /// </summary>
        private void PopulatePopup()
        {
            isInitialized = true;
				
			#region Analytics
            TrackPopupAction(ZTrackConst.Genus.view.ToString());
            #endregion

            gameObject.SetActive(true);

            // Chosen before the coroutine starts, so the lambda captures a fixed state.
            PopupStates nextState;

            if (isFtuePopup)
            {
                nextState = PopupStates.Ftue;
            }
            else
            {
                nextState = PopupStates.Intro;
            }

            StartCoroutine(WaitForAnimation(popupAnimation[FadeInAnimation], 
            (AnimationState anim) =>
            {
                ChangePopupState(nextState);
            }));
        }

        /// <summary>
        /// Ftue stops until FtueButtonPressed. Intro and FtueToIntro each start the gem step after
        /// their own clip. IntroToMain shows the final content and is the only state that sends the
        /// displayed request.
        /// </summary>
        private void ChangePopupState(PopupStates newState)
        {
            currentPopupState = newState;

            switch (currentPopupState)
            {
                case PopupStates.Ftue:
                    PopulateFtueContent();
                    popupAnimation.Play(FtueInAnimation);
                    break;
                case PopupStates.Intro:
                    PopulateIntroContent();
                    popupAnimation.Play(IntroInAnimation);
                    //wait for intro anim to finish then get new content
                    StartCoroutine(WaitForAnimation(popupAnimation[IntroInAnimation], ((AnimationState anim) =>
                    {
                        PopulateGemsAndPlayAnimation();
                    })));
                    break;
                case PopupStates.FtueToIntro:
                    PopulateIntroContent();
                    popupAnimation.Play(FtueToIntroAnimation);
                    StartCoroutine(WaitForAnimation(popupAnimation[FtueToIntroAnimation], ((AnimationState anim) =>
                    { 
                        PopulateGemsAndPlayAnimation();
                    })));
                    break;
                case PopupStates.IntroToMain:
                    PopulateMainContent();
                    popupAnimation.Play(IntroToMainAnimation);
                    SendPopupDisplayedRequest();
                    break;
            }
        }

        #region Populate Content&Gems

        /// <summary>
        /// The cancel button is hidden in the FTUE and intro content and shown only with the main
        /// content.
        /// </summary>
        private void PopulateFtueContent()
        {
            cancelButton.gameObject.SetActive(false);
            ftueTitle.text = ftueData.GetString(TitleKey);
            ftueLowerLabel.text = ftueData.GetString(LowerLabelKey);
            ftueButtonLabel.text = ftueData.GetString(ButtonTextKey);
        }

        private void PopulateIntroContent()
        {
            cancelButton.gameObject.SetActive(false);
            icTitle.text = introData.GetString(TitleKey);
            icUpperLabel.text = introData.GetString(UpperLabelKey);
            icLowerLabel.text = introData.GetString(LowerLabelKey);
        }

        private void PopulateMainContent()
        {
            cancelButton.gameObject.SetActive(true);
            mcTitle.text = mainData.GetString(TitleKey);
            mcUpperLabel.text = mainData.GetString(UpperLabelKey);
            mcLowerLabel.text = mainData.GetString(LowerLabelKey);
            mcButtonLabel.text = mainData.GetString(ButtonTextKey);
        }

        /// <summary>
        /// Requires the cached loyalty feature. Equal indexes load only the current tier's gem into
        /// anchor B, with A's flag preset so one gem is enough to animate. Otherwise it loads the
        /// previous tier into A and the next tier into B. Example: previous 1 and current 3 request
        /// tiers 1 and 2, leaving currentAnimationTierIndex at 2.
        /// </summary>
        private void PopulateGemsAndPlayAnimation()
        {
            LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();

            if (loyaltyFeature == null)
            {
                string error = string.Format("Popup={0}. Failed to get an instance of loaded feature while trying to populate gems in the intro content.", Channel);
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                Dismiss();
                return;
            }

            // ValidatePayloadData skips the ordering check for FTUE payloads, so a tier-down can
            // first be caught here.
            if (previousTierIndex > currentTierIndex)
            {
                string error = string.Format("Popup={0}. PreviousTierIndex={1} is more than CurrentTierIndex={2}. We don't support tier downs.", Channel, previousTierIndex, currentTierIndex);
                TrackPopupAction(ZTrackConst.Genus.error.ToString(), error);
                Singleton<Log>.instance.Error(error);
                Dismiss();
                return;
            }

            if (previousTierIndex == currentTierIndex)
            {
                // Do not play animation because popup was already set for current tier
                String gemName = loyaltyFeature.GetCurrentLoyaltyTier().tierPrefabName;
                isGemALoaded = true;
                // Setting the index to the current tier makes the animation callback go straight
                // to the main content after one knock.
                currentAnimationTierIndex = currentTierIndex;
                BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, gemName, icGemB.transform, SecondGemLoaded);
                return;
            }

            // Play animation: PreviousTier -> CurrentTier
            currentAnimationTierIndex = previousTierIndex;
            
            string firstGemName = loyaltyFeature.GetTierByIndex(currentAnimationTierIndex).tierPrefabName;

            currentAnimationTierIndex++;
            
            string secondGemName = loyaltyFeature.GetTierByIndex(currentAnimationTierIndex).tierPrefabName;

            // Both requests are in flight at once; whichever callback lands second triggers
            // PickGemAnimation to play.
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, firstGemName, icGemA.transform, FirstGemLoaded);
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, secondGemName, icGemB.transform, SecondGemLoaded);  
        }

        /// <summary>
        /// Binds the error text and gem A's flag for OnGemLoaded.
        /// </summary>
        private void FirstGemLoaded(GameObject badgePrefab)
        {
            string error = string.Format("BadgePrefab was null while trying to load the first gem for previousTierIndex={0} at GemA position in TierUpPopup. TierUpPopup will be missing the main gem in the center.", previousTierIndex.ToString());
            OnGemLoaded(badgePrefab, error, ref isGemALoaded);
        }

        /// <summary>
        /// Also used for every later gem requested during the chain, into either anchor, so it
        /// always sets isGemBLoaded.
        /// </summary>
        private void SecondGemLoaded(GameObject badgePrefab)
        {
            string error = string.Format("BadgePrefab was null while trying to load currentAnimationTierIndex={0} gem at position in TierUpPopup. TierUpPopup will be missing animations. PreviousTierIndex={1}. CurrentTierIndex={2}.", currentAnimationTierIndex, previousTierIndex, currentTierIndex);
            OnGemLoaded(badgePrefab, error, ref isGemBLoaded);
        }

        //if loading of a gem fails, then play the anim with only the gem which was able to load. Eg GEMA and GEMB, if GEMA load fails, we only see GEMB etc.
        private void OnGemLoaded(GameObject badgePrefab, String errorMessage, ref bool isbadgeLoaded)
        {
            //failed to load prefab
            if (badgePrefab == null)
            {
                Singleton<Log>.instance.Error(errorMessage);

                // On failure the popup skips the remaining animations and jumps to the main
                // content.
                isbadgeLoaded = false;
                
                //just display the main gem without playing any animations. User will still be able to tap on the Main button and see the user's current tier
                ChangePopupState(PopupStates.IntroToMain);
                return;
            }
            else
            {
                // Scale and layer are set on every instance so it renders as a gem under the
                // configured gem layer.
                badgePrefab.transform.localScale = scaleForGems;
                CasinoUtility.SetLayerOfGameObjectAndChildren(badgePrefab, LayerMask.NameToLayer(layerForGems));

                isbadgeLoaded = true;
                PickGemAnimation();
            }
        }

        #endregion

        #region Gem Animations

        /// <summary>
        /// Does nothing until both gems are loaded. Calls alternate between the forward knock,
        /// which refills anchor A next, and the reverse knock, which refills anchor B.
        /// </summary>
        private void PickGemAnimation()
        {
            if (!isGemALoaded || !isGemBLoaded)
            {
                return;
            }
            
            if (shouldPlayGemKnockingAnimation)
            {
                PlayAnimationAndRequestNext(GemKnockingAnimation, icGemA);
            }
            else
            {
                PlayAnimationAndRequestNext(GemKnockingAnimationReverse, icGemB);
            }
        }

        /// <summary>
        /// Plays the clip, then flips the direction. While tiers remain it clears the anchor that
        /// was knocked out, moves it back off-popup, and loads the next tier into it. Clearing
        /// isGemBLoaded makes PickGemAnimation wait for that load. Example with previous 1 and
        /// current 3: the forward knock runs at index 2, tier 3 loads into A, the reverse knock
        /// runs, and index 3 then ends the chain.
        /// </summary>
        private void PlayAnimationAndRequestNext(string animationName, GameObject gameObjectToInstantiateNextGem)
        {
            popupAnimation.Play(animationName);

            //wait for animation to finish and then play the next one or go to next state based on the state we are in and remaining animations
            StartCoroutine(WaitForAnimation(popupAnimation[animationName], (AnimationState state) =>
            {
                shouldPlayGemKnockingAnimation = !shouldPlayGemKnockingAnimation;

                if (currentAnimationTierIndex < currentTierIndex)
                {
                    //destroy the previous gems so the new one doesn't have a duplicate parented to it in animation
                    foreach (Transform transform in gameObjectToInstantiateNextGem.transform)
                    {
                        GameObject.Destroy(transform.gameObject);
                    }

                    gameObjectToInstantiateNextGem.transform.position = offPopupGemPosition;
                    LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();

                    if (loyaltyFeature == null)
                    {
                        Singleton<Log>.instance.Error("Unable to get an instace of loyalty feature while trying to load next gem and play animation in TierUpPopup");
                        return;
                    }

                    //we always pass currentAnimationTierIndex+1 into the function so that we don't have a duplicate animation based on a previous gem.
                    currentAnimationTierIndex++;
                    String gemName = loyaltyFeature.GetTierByIndex(currentAnimationTierIndex).tierPrefabName;
                    isGemBLoaded = false;
                    BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, gemName, gameObjectToInstantiateNextGem.transform, SecondGemLoaded);
                }
                else
                {
                    //wait so that we don't instantiate the new gem before the next animation is played (otherwise it will show up for a second before the next animation plays)
                    CasinoUtility.InvokeAfterDelay(this, TimeToWaitOnIntroContent, () => {
                        ChangePopupState(PopupStates.IntroToMain);
                    });
                }
            }));
        }

        #endregion

        #region Button Callbacks

        /// <summary>
        /// Moves from the FTUE screen into the intro and gem animation, and reports the FTUE as
        /// accepted.
        /// </summary>
        public void FtueButtonPressed()
        {
            TrackPopupAction(ZTrackConst.Genus.click.ToString());

            ChangePopupState(PopupStates.FtueToIntro);
            SendPopupAcceptedRequest();
        }

        /// <summary>
        /// Requests the hub popup, then dismisses this one; the hub's source is set only when its
        /// creation callback returns an object.
        /// </summary>
        public void MainButtonPressed()
        {
            TrackPopupAction(ZTrackConst.Genus.click.ToString());

            OpenLoyaltyHupPopup();
            Dismiss();
        }

        #endregion

        /// <summary>
        /// Creation is asynchronous; a null result is only logged, and the source is assigned only
        /// when the created object has the hub component.
        /// </summary>
        private void OpenLoyaltyHupPopup()
        {
            PopupFactory popupFactory = Singleton<PopupFactory>.instance;
            popupFactory.CreatePopup(LoyaltyPopupName, (GameObject popupObj) =>
            {
                if (popupObj == null)
                {
                    Singleton<Log>.instance.Error("Failed to open VIPCenter={0} in tier up popup", LoyaltyPopupName);
                    return;
                }
                else
                {
                    LoyaltyHubPopup loyaltyHubPopup = popupObj.GetComponent<LoyaltyHubPopup>();
                    if (loyaltyHubPopup != null)
                    {
                        loyaltyHubPopup.source = LotyaltyHubPopupSource;
                    }
                }
            });
        }

        /// <summary>
        /// Both requests carry the ids from the setters and differ only in the callback action.
        /// </summary>
        private void SendPopupAcceptedRequest()
        {
            RegisterPopupDisplayedRequest request = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Accepted);
            request.Send();
        }

        private void SendPopupDisplayedRequest()
        {
            RegisterPopupDisplayedRequest request = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Displayed);
            request.Send();
        }

        #region Tracking Helpers

        //ZTrack
        private void TrackPopupAction(string genus, string message = null)
        {
            // Every report carries the previous and current tier indexes as phylum and class plus
            // the app version. The optional message goes into the milestone field and is passed
            // only on error paths.
            ZTrackReport zTrackReport = new ZTrackReport();
            zTrackReport.Counter(ZTrackConst.Counter.loyalty);
            zTrackReport.Kingdom(kingdom); // whether the particular tier up popup was shown or an ftue was shown
            zTrackReport.Phylum(previousTierIndex);
            zTrackReport.Class(currentTierIndex);
            zTrackReport.Family(Casino.Utility.DeviceInformation.DeviceInfo.currentDevice.appVersion.ToString());
            zTrackReport.Genus(genus);

            if (message != null)
            {
                zTrackReport.Milestone(message);
            }
            
            zTrackReport.Report();
        }
        #endregion
    }
}
