/*
 * Runs a two-tab referral popup: the refer tab shares the player's referral code through email,
 * SMS, clipboard or native share, and the redeem tab submits another code as a
 * ClaimReferralsCodeRequest. Awake clears every label, picks the visible tab from two levers and
 * requests the ReferralsFeature, and OnFeatureLoaded then fills the texts and locks or unlocks
 * redeeming. InitializeFromData may switch to the redeem tab and prefill a code from the message
 * payload. Share buttons record the channel time and family, which OnDismissed reads to track how
 * the popup was closed. OnDestroy cancels the claim request, the delayed calls and the feature
 * request.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.UI.Vfx;
using Wellezo.Casino.Unity.Sharing;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Poker.Features.Referrals;

namespace Wellezo.Poker.UI.Referrals
{
    public class ReferralsPopup : ZTrackMessagingPopup
    {
        private const string ChipAmountLocKey = "referrals.redeemSucesss.chips";
        private const string DefaultRedeemFailLocKey = "referrals.redeemFail.default";
        private const string DefaultRedeemInputLocKey = "referrals.redeem.inputPrefill";

        private const string PayloadKey = "payload";
        private const string ShowRedeemTabKey = "redeem";
        private const string PrefillCodeKey = "code";

        public const string ErrorPrefix = "ReferralsPopupError:";

        [RequireField]
        [SerializeField]
        private GameObject tabHeaderRoot;

        [SerializeField]
        [RequireField]
        private GameObject referTabRoot;

        [SerializeField]
        [RequireField]
        private GameObject redeemTabRoot;

        [SerializeField]
        [RequireField]
        private UIButton referTabButton;

        [RequireField]
        [SerializeField]
        private UIButton redeemTabButton;

        [SerializeField]
        [RequireField]
        private ToggleObjects tabsHeaderToggle;

        [SerializeField]
        [RequireField]
        private UILabel rewardInfoTopLabel;

        [SerializeField]
        [RequireField]
        private UILabel rewardInfoBottomLabel;

        [SerializeField]
        [RequireField]
        private GameObject moreInfoRoot;

        [RequireField]
        [SerializeField]
        private UILabel moreInfoLabel;

        [SerializeField]
        [RequireField]
        private UILabel referralCodeLabel;

        [RequireField]
        [SerializeField]
        private UILabel copyFeedbackLabel;

        /// <summary>
        /// Delay passed to CasinoUtility.InvokeAfterDelay before the copy-feedback label starts
        /// fading.
        /// </summary>
        [SerializeField]
        private long copyFeedbackAppearanceTime = 1500;

        /// <summary>
        /// Length of the fade to alpha 0 that follows, in seconds.
        /// </summary>
        [SerializeField]
        private float copyFeedbackTweenTimeSeconds = 0.5f;

        [SerializeField]
        [RequireField]
        private UIInput codeInput;

        [SerializeField]
        [RequireField]
        private UIButton codeInputButton;

        [SerializeField]
        [RequireField]
        private UIButton redeemSubmitButton;

        [RequireField]
        [SerializeField]
        private UILabel redeemLockedLabel;

        [RequireField]
        [SerializeField]
        private UILabel redeemFailLabel;

        [RequireField]
        [SerializeField]
        private GameObject claimSuccessRoot;

        [SerializeField]
        [RequireField]
        private UILabel claimMessageLabel;

        [SerializeField]
        [RequireField]
        private VfxHandler claimVfxHandler;

        /// <summary>
        /// Set by each share-channel click; OnDismissed measures the close time against it.
        /// </summary>
        private DateTime timeWhenLastChannelAccessed;

        /// <summary>
        /// Both cancelables start as EmptyCancelable so OnDestroy can cancel them even when no
        /// request was made.
        /// </summary>
        private ICancelable claimRequest = EmptyCancelable.Instance;

        private ICancelable featureRequest = EmptyCancelable.Instance;
        
        /// <summary>
        /// Chooses which class OnDismissed tracks; in this code only Awake sets it, and only when
        /// the redeem lever alone is on.
        /// </summary>
        private bool isRedeemTabOpen;

        /// <summary>
        /// Last share channel used (email, text, copy, other or learn_more), reported by
        /// OnDismissed; it holds the enum's default until a channel is picked.
        /// </summary>
        private ZTrackConst.Family ZTrackFamily;

        public void Awake()
        {
            bool referTabLever = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.ReferralsReferTab", false);
            bool redeemTabLever = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.ReferralsRedeemTab", false);

            // Everything starts hidden or blank so nothing stale shows before OnFeatureLoaded
            // supplies the real texts; submit stays off until a code is typed.
            this.tabHeaderRoot.SetActive(false);
            this.moreInfoRoot.SetActive(false);
            this.referralCodeLabel.text = string.Empty;
            this.rewardInfoTopLabel.text = string.Empty;
            this.rewardInfoBottomLabel.text = string.Empty;
            this.moreInfoLabel.text = string.Empty;
            this.copyFeedbackLabel.gameObject.SetActive(false);
            this.redeemLockedLabel.text = string.Empty;
            this.redeemFailLabel.text = string.Empty;
            this.claimSuccessRoot.SetActive(false); 
            this.redeemSubmitButton.isEnabled = false;

            // Lever cases: with both on, the tab header shows and the refer tab opens; with refer
            // only, the refer tab opens without a header; with redeem only, the redeem tab opens;
            // with neither, Awake displays no tab.
            if (referTabLever && redeemTabLever)
            {
                this.tabHeaderRoot.SetActive(true);
                this.DisplayReferTab();
            }
            else if (referTabLever)
            {
                this.DisplayReferTab();
            }
            else if (redeemTabLever)
            {
                this.DisplayRedeemTab();
                this.isRedeemTabOpen = true;
            }

            this.featureRequest = CasinoApp.instance.features.Request<ReferralsFeature>(this.OnFeatureLoaded);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Cancels the pending claim request, the delayed copy-feedback fade registered with
            // this popup as requester, and the feature request.
            this.claimRequest.Cancel();
            CasinoUtility.CancelInvokeByRequester(this);
            this.featureRequest.Cancel();
        }

        public void OnFeatureLoaded(ReferralsFeature feature)
        {
            this.referralCodeLabel.text = feature.GetReferralCode();
            this.rewardInfoTopLabel.text = feature.GetRewardsTopLoc();
            this.rewardInfoBottomLabel.text = feature.GetRewardsBottomLoc();

            this.moreInfoLabel.text = feature.GetTermsAndConditionsLoc();

            // When locked, submit, the input and its button are disabled, the locked message shows
            // and the input label is emptied; when unlocked, these are re-enabled and the input
            // gets its localized placeholder.
            if(!feature.IsRedeemUnlocked())
            {
                this.redeemSubmitButton.isEnabled = false;
                this.redeemLockedLabel.text = feature.GetRedeemLockedMessage();
                this.codeInput.enabled = false;
                this.codeInputButton.isEnabled = false;
                this.codeInput.label.text = string.Empty;
            }
            else
            {
                this.redeemSubmitButton.isEnabled = true;
                this.redeemLockedLabel.text = string.Empty;
                this.codeInput.enabled = true;
                this.codeInputButton.isEnabled = true;
                this.codeInput.defaultText = DefaultRedeemInputLocKey.ZLocalize(); 
            }
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // Without a cached feature, no close event is tracked and null is returned instead of
            // the empty args.
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return null;
            }

            DateTime timeNow = DateTime.Now;
            TimeSpan timeInChannel = timeNow - this.timeWhenLastChannelAccessed;

            string family = this.GetZTrackFamily().ToString();

            // A close from the share tab carries the last channel family, while a close from the
            // redeem tab sends none.
            if (!isRedeemTabOpen)
            {
                feature.TrackReferralActions(ZTrackConst.Class.referrals_share, family, ZTrackConst.Genus.close, timeInChannel.Milliseconds, null);
            }
            else
            {
                feature.TrackReferralActions(ZTrackConst.Class.referrals_redeem, null, ZTrackConst.Genus.close, timeInChannel.Milliseconds, null);
            }
          
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public override bool InitializeFromData(CheckableDictionary data)
        {
            CheckableDictionary payload = data.GetDictionaryCheckable<CheckableDictionary>(PayloadKey);

            // DisplayRedeemTab empties codeInput, so it must run before the prefill below or the
            // prefilled code would be wiped.
            if (payload.GetBool(ShowRedeemTabKey, false))
            {
                this.DisplayRedeemTab();
            }

            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            // The prefill and the view tracking both happen only when redeeming is unlocked;
            // otherwise the payload code is ignored, and true is still returned.
            if (feature != null && feature.IsRedeemUnlocked())
            {
                string code = payload.GetString(PrefillCodeKey, string.Empty);
                if (!string.IsNullOrEmpty(code))
                {
                    this.codeInput.value = code;
                    // Mirrors the prefilled value into the label, and because the code is
                    // non-empty this also enables submit.
                    this.UpdateCodeLabelOnUpdate();
                }

                feature.SetZTrackPhylum(this.GetPopupCreator());
                feature.TrackReferralActions(ZTrackConst.Class.referrals_share, null, ZTrackConst.Genus.view);
            }           

            return true;
        }

        public void OnEmailButtonClicked()
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }

            // With native-only sharing, this click is handled entirely by
            // OnNativeShareButtonClicked, so it is tracked as family other, not email.
            if (feature.UseNativeShareOnly())
            {
                this.OnNativeShareButtonClicked();
                return;
            }

            this.timeWhenLastChannelAccessed = DateTime.Now;

            // The body is the title, main text and email link joined by single spaces, and the
            // first argument is passed empty.
            Singleton<CasinoSharingManager>.instance.OpenEmailClient(string.Empty, feature.GetEmailSubjectLoc(), feature.GetSharingTitleLoc() + " " + feature.GetSharingMainLoc() + " " + feature.GetEmailLink());

            this.SetZTrackFamily(ZTrackConst.Family.email);

            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, ZTrackConst.Family.email, ZTrackConst.Genus.share);
        }

        public void OnSMSButtonClicked()
        { 
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }

            // Same native-only fallback as the email button.
            if (feature.UseNativeShareOnly())
            {
                this.OnNativeShareButtonClicked();
                return;
            }

            this.timeWhenLastChannelAccessed = DateTime.Now;
            // The message follows the same title, main text and link pattern, using the
            // text-specific link.
            Singleton<CasinoSharingManager>.instance.OpenSMSClient(string.Empty, feature.GetSharingTitleLoc() + " " + feature.GetSharingMainLoc() + " " + feature.GetTextLink());

            this.SetZTrackFamily(ZTrackConst.Family.text);
            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, ZTrackConst.Family.text, ZTrackConst.Genus.share);
        }

        public void OnCopyButtonClicked()
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }

            this.timeWhenLastChannelAccessed = DateTime.Now;
            // Same title, main text and link joined by spaces, this time using the copy link.
            Singleton<CasinoSharingManager>.instance.CopyToClipboard(feature.GetSharingTitleLoc() + " " + feature.GetSharingMainLoc() + " " + feature.GetCopyLink());

            this.copyFeedbackLabel.gameObject.SetActive(true);

            //need to reset alpha due to gameobject always starting inactive, UIWidget does not call update
            this.copyFeedbackLabel.color = new Color(copyFeedbackLabel.color.r, copyFeedbackLabel.color.g, copyFeedbackLabel.color.b);

            // Example with defaults: the label stays fully visible for copyFeedbackAppearanceTime
            // (1500), then fades to alpha 0 over 0.5 seconds. Unity's three-argument Color above
            // sets alpha back to 1, so the next copy shows it again.
            CasinoUtility.InvokeAfterDelay(this, this.copyFeedbackAppearanceTime, () =>
                    TweenAlpha.Begin(this.copyFeedbackLabel.gameObject, this.copyFeedbackTweenTimeSeconds, 0.0f));

            this.SetZTrackFamily(ZTrackConst.Family.copy);
            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, ZTrackConst.Family.copy, ZTrackConst.Genus.share);
        }

        public void OnNativeShareButtonClicked()
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }

            this.timeWhenLastChannelAccessed = DateTime.Now;
            // Native share gets one combined string of title, main text and native-share link.
            Singleton<CasinoSharingManager>.instance.OpenNativeShareText(feature.GetSharingTitleLoc() + " " + feature.GetSharingMainLoc() + " " + feature.GetNativeShareLink());

            this.SetZTrackFamily(ZTrackConst.Family.other);
            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, ZTrackConst.Family.other, ZTrackConst.Genus.share);
        }

        public void OnMoreInfoButtonClicked()
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();

            if (feature == null)
            {
                return;
            }

            // Shows the terms tooltip filled in by OnFeatureLoaded; CloseMoreInfoTooltip hides it
            // again.
            this.moreInfoRoot.SetActive(true);

            // Family learn_more only affects OnDismissed; the event sent here is a view_terms with
            // no family.
            this.SetZTrackFamily(ZTrackConst.Family.learn_more);
            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, null, ZTrackConst.Genus.view_terms);
        }

        public void CloseMoreInfoTooltip()
        {
            this.moreInfoRoot.SetActive(false);
        }

        public void OnRedeemButtonClicked()
        {
            // Clears any previous result and effect so only this attempt's outcome is shown.
            this.redeemFailLabel.text = string.Empty;
            this.claimSuccessRoot.SetActive(false);
            // Submit stays disabled after the response; only UpdateCodeLabelOnUpdate or
            // OnFeatureLoaded enable it again.
            this.redeemSubmitButton.isEnabled = false;
            this.claimVfxHandler.RecycleAllPersistentVFXPrefabs();

            ClaimReferralsCodeRequest request = new ClaimReferralsCodeRequest(this.codeInput.value);
            // Stored so OnDestroy can cancel it if the popup closes first.
            this.claimRequest = request;
            // The response handlers are ValidateClaimResponse, HandleClaimResponse and
            // OnClaimResponseFailure below.
            request.Send(this.ValidateClaimResponse, this.HandleClaimResponse, this.OnClaimResponseFailure);
        }

        /// <summary>
        /// Keeps the input label in sync with the typed value and allows submit only for non-empty
        /// text: "" disables it and "ABC" enables it.
        /// </summary>
        public void UpdateCodeLabelOnUpdate()
        {
            this.codeInput.label.text = this.codeInput.value;
            this.redeemSubmitButton.isEnabled = !string.IsNullOrEmpty(this.codeInput.value);
        }

        public void DisplayReferTab()
        {
            // Toggle(true) selects the refer header state, and the redeem result, error and
            // effects are cleared so they are gone when the redeem tab is shown again.
            this.tabsHeaderToggle.Toggle(true);
            this.referTabRoot.SetActive(true);
            this.redeemTabRoot.SetActive(false);
            this.claimSuccessRoot.SetActive(false);
            this.redeemFailLabel.text = string.Empty;
            this.claimVfxHandler.RecycleAllPersistentVFXPrefabs();

            // The active tab's own button is disabled and the other one is enabled, so the player
            // can switch.
            this.referTabButton.isEnabled = false;
            this.redeemTabButton.isEnabled = true;
        }

        public void DisplayRedeemTab()
        {
            // Each switch to redeem starts from an empty code with the placeholder, and submit
            // stays off until text is entered.
            this.codeInput.value = string.Empty;
            this.codeInput.defaultText = DefaultRedeemInputLocKey.ZLocalize();
            this.redeemSubmitButton.isEnabled = false;
            this.tabsHeaderToggle.Toggle(false);
            this.referTabRoot.SetActive(false);
            this.redeemTabRoot.SetActive(true);

            this.referTabButton.isEnabled = true;
            this.redeemTabButton.isEnabled = false;
        }

        public void OnRedeemTabButtonClicked()
        {
            this.DisplayRedeemTab();

            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }
            // Both tab handlers mark the phylum tab_switch before tracking a view of the tab now
            // shown.
            feature.SetZTrackPhylum(ZTrackConst.Phylum.tab_switch.ToString());
            feature.TrackReferralActions(ZTrackConst.Class.referrals_redeem, null, ZTrackConst.Genus.view);
        }

        public void OnReferTabButtonClicked()
        {
            this.DisplayReferTab();

            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }
            feature.SetZTrackPhylum(ZTrackConst.Phylum.tab_switch.ToString());
            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, null, ZTrackConst.Genus.view);
        }

        private bool ValidateClaimResponse(AjaxResponse response)
        {
            // Accepts only a successful response whose data is not null or empty.
            return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        private void HandleClaimResponse(AjaxResponse response)
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }

            // Response keys: "s" is the success flag, "ra" the reward amount, "m" the server
            // message and "st" the tracking family; missing keys fall back to false, 0 and empty
            // strings.
            bool success = response.responseData.GetBool("s", false);
            long rewardAmount = response.responseData.GetLong("ra", 0);
            string errorMsg = response.responseData.GetString("m", string.Empty);
            string family = response.responseData.GetString("st", string.Empty);

            if (!success)
            {
                // A server message is shown as is; an empty one falls back to the default
                // localized failure text.
                this.redeemFailLabel.text = string.IsNullOrEmpty(errorMsg) ? DefaultRedeemFailLocKey.ZLocalize() : errorMsg;
                feature.TrackReferralActions(ZTrackConst.Class.referrals_share, family, ZTrackConst.Genus.submit, rewardAmount);
            }
            else
            {
                // Example: {"s": true, "ra": 2500} shows the success root with 2500 formatted as
                // dollar currency in the chip message, and spawns the claim effect.
                this.claimSuccessRoot.SetActive(true);
                this.claimMessageLabel.text = ChipAmountLocKey.ZLocalize(rewardAmount.FormatLongForDollarCurrency());
                this.claimVfxHandler.HandleSpawnFxEvent(string.Empty);
                feature.TrackReferralActions(ZTrackConst.Class.referrals_redeem, ZTrackConst.Family.success, ZTrackConst.Genus.submit, rewardAmount);
            }
        }

        private void OnClaimResponseFailure(AjaxResponse response)
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }
            // Always shows the default failure text and tracks the fail family, with no reward
            // amount.
            this.redeemFailLabel.text = DefaultRedeemFailLocKey.ZLocalize();
            feature.TrackReferralActions(ZTrackConst.Class.referrals_redeem, ZTrackConst.Family.fail, ZTrackConst.Genus.submit);
        }

        public void OnRedeemInputTextBoxPressed()
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                return;
            }
            feature.TrackReferralActions(ZTrackConst.Class.referrals_redeem, null, ZTrackConst.Genus.enter_code);
        }

        /// <summary>
        /// Read by OnDismissed; the share and more-info buttons write it through SetZTrackFamily.
        /// </summary>
        public ZTrackConst.Family GetZTrackFamily()
        {
            return this.ZTrackFamily;
        }

        public void SetZTrackFamily(ZTrackConst.Family family)
        {
            this.ZTrackFamily = family;
        }
    }
}
