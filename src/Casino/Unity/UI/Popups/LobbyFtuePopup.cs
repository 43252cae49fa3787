/*
 * Shows a first-time lobby popup that offers a chip bonus. Awake captures the user's current chip
 * total and first name, and the content stays hidden until SetBonusAmount supplies the bonus. That
 * call fills the labels, builds the table served through ILocalizeDataSource and plays the
 * fade-in. Claiming blocks input and requests the LuckyBonusReplacementGrant feature, whose
 * `lobbyFtueBonusGranted` event reports the outcome: success adds the grant to the user's stored
 * chips and runs the claim animations, while failure shows an error popup and dismisses. View,
 * click and auto-close actions are reported to ZTrack under the poker2_ftue class.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.Localization;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Features.LuckyBonus;
using Wellezo.Poker.Auth;

namespace Wellezo.Casino.Unity.UI.Popups
{
    public class LobbyFtuePopup : Popup, ILocalizeDataSource
    {
        public const string Channel = "LobbyFtue";
        public const string ChipGrantFailedPopupTitleLocKey = "ftue.grantFail.title";
        public const string ChipGrantFailedPopupDescLocKey = "ftue.grantFail.body";
        public const string TitleTextKey = "ftue.grantPopup.title";
        public const string BodyTextKey = "ftue.grantPopup.body";
        public const string PopupFadeInAnimation = "LobbyFtueFadeIn";
        public const string WalletFadeInAnimation = "LobbyFtueWalletFadeIn";
        public const string ClaimButtonFadeOutAnimation = "LobbyFtueClaimButtonFadeOut";

        public const int PlayBackwardsSpeed = -1;

        // ztrack types
        private const string ZtrackCounterFlow = "flow";
        private const string ZtrackKingdomPopupDialog = "popup_dialog";
        private const string ZtrackClassFTUE = "poker2_ftue";
        private const string ZtrackGenusView = "view";
        private const string ZtrackGenusAutoClose = "auto_close";
        private const string ZtrackGenusClick = "click";

        private const int chipAnimationSpeed = 1000;
        private const float chipAnimationDelay = 0.05f;
        private const float chipEnlargeSpeed = 0.01f;

        [SerializeField, RequiredField]
        Animation animator;

        [SerializeField, RequireField]
        Animation claimButtonAnimator;

        [SerializeField, RequireField]
        UIWidget buttonAnchor;

        [SerializeField, RequireField]
        UILabel buttonText;

        [SerializeField, RequireField]
        UILabel chipLabel;

        [SerializeField, RequireField]
        Animation walletAnimator;

        long chipAmount;
        string userFirstName;
        long bonusAmount;

        [SerializeField, RequireField]
        GameObject contentPanelInputBlocker;

        [SerializeField, RequireField]
        GameObject content;

        /// <summary>
        /// SetupLocalization fills this table, and because Add throws on a duplicate key,
        /// SetBonusAmount must be called only once per instance.
        /// </summary>
        Dictionary<string, string> localizationTable = new Dictionary<string, string>();
        /// <summary>
        /// Starting with EmptyCancelable lets OnDestroy call Cancel even when the claim button was
        /// never pressed.
        /// </summary>
        ICancelable luckyBonusReplacementGrantFeatureRequest = EmptyCancelable.Instance;

        [SerializeField, RequireField]
        ChipGrantAnimation chipGrantAnimation;

        public void Awake()
        {
            // This fails early if the prefab lacks the fade-in clip that SetupAndDisplayContent
            // plays.
            AnimationState animationState = animator[PopupFadeInAnimation];
            Behavior.AssertTrue(null != animationState, "LobbyFtuePopup missing reference to popup fade in animation");

            Auth.User user = CasinoApp.instance.user;
            Behavior.AssertTrue(user != null, "user is null", "FTUE", "popup");
            PokerUserData pokerUserData = user.userData as PokerUserData;
            Behavior.AssertTrue(pokerUserData != null, "pokerUserData is null", "FTUE", "popup");

            // This is the balance before any grant, and it is later passed as the starting amount
            // for the chip animation.
            chipAmount = pokerUserData.totalChips;
            userFirstName = pokerUserData.firstName;
            // `milestone` is a base-class member that TrackAction sends with every report.
            milestone = "old";            
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// This must run after `bonusAmount` is set, because every label is formatted from it.
        /// </summary>
        void SetupAndDisplayContent()
        {
            SetupLocalization();

            content.SetActive(true);

            // Anchors are refreshed after the content is activated so the button lays out against
            // the now-visible widgets.
            buttonAnchor.ResetAndUpdateAnchors();

            animator.Play(PopupFadeInAnimation, PlayMode.StopAll);
        }

        public override void OnDestroy()
        {
            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);

            // Cancelling stops a pending feature fetch from calling back into the destroyed popup.
            luckyBonusReplacementGrantFeatureRequest.Cancel();

            // GetCached returns the feature only if it is already loaded; if the claim was never
            // started, no handler was attached to it.
            LuckyBonusReplacementGrant luckyBonusReplacementGrant =
                CasinoApp.instance.features.GetCached<LuckyBonusReplacementGrant>();
            if (luckyBonusReplacementGrant != null)
            {
                luckyBonusReplacementGrant.lobbyFtueBonusGranted -= OnGrantChipsCompleted;
            }

            base.OnDestroy();
        }

        public void SetBonusAmount(long bonusAmount)
        {
            this.bonusAmount = bonusAmount;
            SetupAndDisplayContent();
        }

        void SetupLocalization()
        {
            // The same formatted bonus string feeds the chip label, the body, the button and the
            // reward entry.
            string formattedLongValue = StringFormatUtility.FormatLongForDollarCurrency(bonusAmount, true);
            chipLabel.text = formattedLongValue;

            titleLabel.text = TitleTextKey.ZLocalize();
            bodyLabel.text = BodyTextKey.ZLocalize(formattedLongValue);

            buttonText.text = "lobbyFtue.claimButtonText".ZLocalize(formattedLongValue);

            // These keys are what GetLocalizedTextFromKey serves to widgets that use this popup as
            // their data source.
            localizationTable.Add("facebook.userName", userFirstName);
            localizationTable.Add("facebook.welcome", "welcome.thankYou".ZLocalize(userFirstName));
            localizationTable.Add("facebook.reward", "welcome.reward".ZLocalize(formattedLongValue));
        }

        public string GetLocalizedTextFromKey(string key)
        {
            string value;
            if (localizationTable.TryGetValue(key, out value))
                return value;

            // An unknown key yields an empty string rather than null.
            return string.Empty;
        }

        public void OnClaimButtonClick()
        {
            // The blocker stops the content from taking further presses while the grant is
            // pending.
            contentPanelInputBlocker.SetActive(true);

            luckyBonusReplacementGrantFeatureRequest =
                CasinoApp.instance.features.Request<LuckyBonusReplacementGrant>(OnLuckyBonusReplacementGrantFeatureFetched);

            TrackAction(ZtrackGenusClick);
        }

        private void OnLuckyBonusReplacementGrantFeatureFetched(LuckyBonusReplacementGrant luckyBonusReplacementGrant)
        {
            // Removing the handler before adding it keeps a single subscription if the feature is
            // fetched more than once.
            luckyBonusReplacementGrant.lobbyFtueBonusGranted -= OnGrantChipsCompleted;
            luckyBonusReplacementGrant.lobbyFtueBonusGranted += OnGrantChipsCompleted;

            // The outcome comes back through OnGrantChipsCompleted.
            luckyBonusReplacementGrant.GrantLobbyFtueBonus();
        }

        private void OnGrantChipsCompleted(bool wasSuccessful, long grantAmount)
        {
            if (wasSuccessful)
            {
                Singleton<Log>.instance.Channel(Channel, "Ftue grant chips successful, grant_amount={0}", new object[] { grantAmount });
                Auth.User user = CasinoApp.instance.user;
                Behavior.AssertTrue(user != null, "user is null", 
                    "FTUE", "popup", "feature");
                PokerUserData pokerUserData = user.userData as PokerUserData;
                Behavior.AssertTrue(pokerUserData != null, "pokerUserData is null",
                    "FTUE", "popup", "feature");
                // For example, with 5,000 chips and a 2,000 grant the stored total becomes 7,000,
                // while `chipAmount` still holds the 5,000 captured in Awake as the animation's
                // start.
                pokerUserData.totalChips = pokerUserData.totalChips + grantAmount;
                claimButtonAnimator.Play(ClaimButtonFadeOutAnimation);
                walletAnimator.Play(WalletFadeInAnimation);
                AnimateClaimChips();
            }
            else
            {
                // On failure no chips are added; an error popup is shown and this popup closes.
                Singleton<PopupFactory>.instance.CreateOneButtonErrorPopup(
                    ChipGrantFailedPopupTitleLocKey.ZLocalize(),
                    ChipGrantFailedPopupDescLocKey.ZLocalize());
                Dismiss();
            }
        }

        public void AnimateClaimChips()
        {
            // The animation uses `bonusAmount` from SetBonusAmount, not the `grantAmount` the
            // server reported.
            chipGrantAnimation.StartAnimation(chipAmount, bonusAmount);
            chipGrantAnimation.AnimateClaimChips();
        }

        public void AutoDismiss()
        {
            // An auto_close action is tracked, distinct from the click and view actions.
            TrackAction(ZtrackGenusAutoClose);
            Dismiss();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            TrackAction(ZtrackGenusView);
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        void TrackAction(string genus)
        {
            // Each call builds a new report, and the phylum comes from the base class's
            // GetZTrackPhylum.
            ZTrackReport zTrackReport = new ZTrackReport();
            zTrackReport.Counter(ZtrackCounterFlow);
            zTrackReport.Kingdom(ZtrackKingdomPopupDialog);
            zTrackReport.Phylum(GetZTrackPhylum());
            zTrackReport.Class(ZtrackClassFTUE);
            zTrackReport.Genus(genus);
            zTrackReport.Milestone(milestone);
            zTrackReport.Report();
        }
    }
}
