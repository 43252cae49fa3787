using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.TicketRewards.DataModels;

namespace Wellezo.Poker.Features.TicketRewards
{
    /// <summary>
    /// Shows one of three panels: redeem, claimed or failed. Buttons are enabled from the ticket
    /// balance against each tier's cost.
    /// </summary>
    public class RedeemTicketForRewardsController : Wellezo.Casino.Unity.Behavior
    {
        private const string RedeemTicketsClaimMoreLocKey = "challenges.redeem.success.button";
        private const string RedeemTicketsGoBackLocKey = "challenges.redeem.failure.button";

        private const string RewardsScreenTitleLocKey = "challenges.redeem.title";
        private const string RewardsSuccessLabelLocKey = "challenges.redeem.success.label";
        private const string RewardsSuccessTitleLabelLocKey = "challenges.redeem.success.title.label";
        private const string RewardsFailureLabelLocKey = "challenges.redeem.failure.label";

        private const string ChipRewardLabelLocKey = "challenges.redeem.chips.label";
        private const string XPRewardLabelLocKey = "challenges.redeem.xp.label";
        private const string GoldRewardLabelLocKey = "challenges.redeem.gold.label";

        /// <summary>
        /// Compared against each tier's cost to enable that tier's button.
        /// </summary>
        private int redeemableTickets;

        [SerializeField]
        private UILabel ticketWallet;

        // BEGIN: Prefab Game Object objects
        [SerializeField, RequireField]
        private GameObject redeemRewardsGameObject;
        // END: Prefab game object objects

        // BEGIN: Rewards pane Labels

        [RequireField, SerializeField]
        private UILabel rewardsScreenTitleLabel;

        [RequireField, SerializeField]
        private UILabel rewardsScreenContentLabel;
        [SerializeField, RequireField]
        private string rewardsScreenContentLocKey = "challenges.redeem.content";

        [RequireField, SerializeField]
        private UILabel bronzeTierRewardsTitleLabel;
        // BEGIN: claim buttons for bronze rewards
        [RequireField, SerializeField]
        private UIButton bronzeButton;
        [RequireField, SerializeField]
        private UILabel bronzeRewardAmountLabel;
        // END: claim button for bronze rewards
        // BEGIN: 'GET MORE' labels/Objects
        [SerializeField, RequireField]
        private GameObject bronzeTierGetMoreGameObject;
        [SerializeField, RequireField]
        private UILabel bronzeTierGetMoreLabel;
        // END: 'GET MORE' Label/Objects

        // END: claim buttons for bronze rewards
        [SerializeField, RequireField]
        private UILabel silverTierRewardsTitleLabel;
        // BEGIN: claim buttons for silver rewards
        [SerializeField, RequireField]
        private UILabel silverRewardAmountLabel;
        [SerializeField, RequireField]
        private UIButton silverButton;
        [SerializeField, RequireField]
        private GameObject silverTierGetMoreGameObject;
        [SerializeField, RequireField]
        private UILabel silverTierGetMoreLabel;
        // END: claim buttons for silver rewards
        [RequireField, SerializeField]
        private UILabel goldTierRewardsTitleLabel;
        // BEGIN: claim buttons for gold rewards
        [SerializeField, RequireField]
        private UILabel goldRewardAmountLabel;
        [RequireField, SerializeField]
        private UIButton goldButton;
        [SerializeField, RequireField]
        private GameObject goldTierGetMoreGameObject;
        [SerializeField, RequireField]
        private UILabel goldTierGetMoreLabel;
        // END: claim buttons for gold rewards

        // Loading spinner
        [SerializeField, RequireField]
        private UIWidget loadingSpinnerWidget;

        // END: Rewards pane Labels

        // BEGIN: Rewards Claimed Pane
        // Panel
        [RequireField, SerializeField]
        private GameObject rewardClaimedStateGameObject;

        [SerializeField, RequireField]
        private UILabel rewardsSuccessLabel;

        [SerializeField, RequireField]
        private UILabel chipRewardLabel;

        [SerializeField, RequireField]
        private UILabel chipRewardAmount;

        [RequireField, SerializeField]
        private UILabel xpRewardLabel;

        [SerializeField, RequireField]
        private UILabel xpRewardAmount;

        [RequireField, SerializeField]
        private UILabel goldRewardLabel;

        [SerializeField, RequireField]
        private UILabel goldRewardAmount;

        [RequireField, SerializeField]
        private GameObject bronzeRewardAnchorObject;

        [SerializeField, RequireField]
        private GameObject silverRewardAnchorObject;

        [SerializeField, RequireField]
        private GameObject goldRewardAnchorObject;

        [RequireField, SerializeField]
        private UIButton claimMoreButton;

        [RequireField, SerializeField]
        private UILabel claimMoreButtonLabel;

        [SerializeField]
        private GenericVFXLoader bronzeRewardGenericVfxLoader;

        [SerializeField]
        private GenericVFXLoader silverRewardGenericVfxLoader;

        [SerializeField]
        private GenericVFXLoader goldRewardGenericVfxLoader;
        // END: Rewards Claimed Pane

        // BEGIN: Failure to claim tickets pane
        [RequireField, SerializeField]
        private GameObject rewardClaimFailedStateGameObject;

        [RequireField, SerializeField]
        private UILabel rewardFailLabel;

        [RequireField, SerializeField]
        private UIButton backButton;

        [SerializeField, RequireField]
        private UILabel backButtonLabel;
        // END: Failure to claim tickets panel

        private LoadingSpinner redeemLoadingSpinner;
        /// <summary>
        /// True only after a successful redemption, until the next redraw or failure.
        /// </summary>
        private bool canClaimAnother = false;

        /// <summary>
        /// Tier code of the most recent redeem request, kept for tracking.
        /// </summary>
        private string claimingRewardTier;

        // Feature Cancelable
        private ICancelable ticketRewardFeatureRequest = EmptyCancelable.Instance;

        // BEGIN: Unity Methods
        // Use this for initialization
        void Start()
        {
            // Fetch Background screen title label and content text
            rewardsScreenTitleLabel.text = RewardsScreenTitleLocKey.ZLocalize();
            rewardsScreenContentLabel.text = rewardsScreenContentLocKey.ZLocalize();
            // The callback can run more than once. Each run rebinds the events and redraws the
            // panel.
            ticketRewardFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<TicketRewardsFeature>(OnTicketRewardsFeatureLoaded);
        }

        /// <summary>
        /// Awake runs before OnEnable and Start, so buttons stay disabled and get-more objects
        /// hidden until tier data arrives.
        /// </summary>
        void Awake()
        {
            // We disable the Get More game Objects on default, as they will be activated if needed, when a tier is no more claimable
            bronzeTierGetMoreGameObject.SetActive(false);
            silverTierGetMoreGameObject.SetActive(false);
            goldTierGetMoreGameObject.SetActive(false);

            bronzeButton.isEnabled = false;
            silverButton.isEnabled = false;
            goldButton.isEnabled = false;
        }

        /// <summary>
        /// Cancelling the pending request keeps its callback from reaching this destroyed object.
        /// Handlers are removed only if the feature is still cached.
        /// </summary>
        void OnDestroy()
        {
            this.ticketRewardFeatureRequest.Cancel();

            // Deregister for events
            TicketRewardsFeature ticketRewardFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
            if (ticketRewardFeature != null)
            {
                ticketRewardFeature.redeemedRewards -= OnRedeemedRewards;
                ticketRewardFeature.ticketBalanceUpdated -= OnTicketBalanceUpdated;
            }

            // The spinner is created on the first redeem, so it is null if none happened.
            if (this.redeemLoadingSpinner != null)
            {
                this.redeemLoadingSpinner.Dispose();
                this.redeemLoadingSpinner = null;
            }
        }
        // END: Unity Methods

        public void OnEnable()
        {
            // On the first enable the feature may not be cached yet, and drawing waits for the
            // Start callback. On later enables the panel is redrawn at once, back in the redeem
            // state.
            TicketRewardsFeature ticketRewardFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
            if (ticketRewardFeature == null)
            {
                return;
            }

            RenderRedeemRewardsPanel();
        }

        // Feature is Ready
        private void OnTicketRewardsFeatureLoaded(TicketRewardsFeature ticketRewardsFeature)
        {
            // Always deregister first, no harm if we weren't already registered
            // This step is needed, because we are subscribed to the feature, and this gets called every time the subscription happens
            // We want to register for events each time, otherwise we will loose registrations, every time we close the pane, because the feature dies out
            ticketRewardsFeature.redeemedRewards -= OnRedeemedRewards;
            ticketRewardsFeature.redeemedRewards += OnRedeemedRewards;

            // Always deregister first, no harm if we weren't already registered
            // This step is needed, because we are subscribed to the feature, and this gets called every time the subscription happens
            // We want to register for events each time, otherwise we will loose registrations, every time we close the pane, because the feature dies out
            ticketRewardsFeature.ticketBalanceUpdated -= OnTicketBalanceUpdated;
            ticketRewardsFeature.ticketBalanceUpdated += OnTicketBalanceUpdated;

            // We track this here in OnTicketRewardsFeatureLoaded, because we want to always track, when user clicks on button
            // Otherwise, we won't be tracking this, when TicketRewardsFeature is already loaded
            ticketRewardsFeature.TrackRedeemTicketsForRewardsActions(ZTrackConst.Counter.challenge_menu, ZTrackConst.Kingdom.redeem_menu, string.Empty, ZTrackConst.Class.view);

            // Redraws with the loaded feature, so buttons match the current balance.
            RenderRedeemRewardsPanel();
        }

        private void OnTicketRewardsFeatureFailed()
        {
            Singleton<Log>.instance.Error("{0}Feature={1} is null when called TicketRewards Feature to redeem rewards. Users won't be able to redeem tickets for rewards and open rewards pane", "TicketRewardError:", "feature.UnifiedClient.TicketRewardsFeature");
            ActivateRewardsClaimFailedGameObject();
        }

        private void OnTicketBalanceUpdated(int ticketAmount)
        {
            redeemableTickets = ticketAmount;
            // Any balance change refreshes all three tier rows and their buttons.
            PopulateDataForRedeemRewardsState();
        }

        // BEGIN: UI Functions to handle state
        private void RenderRedeemRewardsPanel()
        {
            canClaimAnother = false;
            // Initialize the Redeem Rewards and Requirement Screens default state
            this.rewardsScreenContentLabel.text = this.rewardsScreenContentLocKey.ZLocalize();
            // Turned back on here because the failed state disables the content label.
            this.rewardsScreenContentLabel.enabled = true;
            PopulateDataForRedeemRewardsState();

            // Get the Claim Tickets for Rewards Game object and deactivate it
            rewardClaimedStateGameObject.SetActive(false);

            // Failure to claim tickets panel
            rewardClaimFailedStateGameObject.SetActive(false);

            // Redeem rewards panel
            redeemRewardsGameObject.SetActive(true);
            
            this.SetVfxPlayOnEnable(this.bronzeRewardGenericVfxLoader, true);
            this.SetVfxPlayOnEnable(this.silverRewardGenericVfxLoader, true);
            this.SetVfxPlayOnEnable(this.goldRewardGenericVfxLoader, true);
        }

        private void PopulateDataForRedeemRewardsState()
        {
            TicketRewardsFeature ticketRewardFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
            // Without a cached feature the rows keep their previous values. Before any data, that
            // means the Awake defaults with every button disabled.
            if (ticketRewardFeature == null)
            {
                Singleton<Log>.instance.Error("{0}Feature={1} is null when called TicketRewards Feature to redeem rewards. Users won't be able to redeem tickets for rewards and open rewards pane", "TicketRewardError:", "feature.UnifiedClient.TicketRewardsFeature");
            }
            else
            {
                // When we use GetTicketBalance instead of ticketBalanceUpdated, during feature Load, we don't have to register again to an event that is called once
                // We would be registering again for ticketBalanceUpdated, that would get called once and we would have to deregister for it to not loose event everytime, the pane auto closes
                this.redeemableTickets = ticketRewardFeature.GetTicketBalance();
                // The wallet label is optional on the prefab.
                if (this.ticketWallet != null)
                {
                    ticketWallet.text = this.redeemableTickets.ToString();
                }

                // Bronze Tickets Requirement Pane
                RewardTier bronzeTier = ticketRewardFeature.GetBronzeRewardTier();
                this.SetRewardTierData(bronzeTier, this.bronzeTierRewardsTitleLabel, this.bronzeTierGetMoreGameObject, this.bronzeTierGetMoreLabel, this.bronzeRewardAmountLabel, this.bronzeButton);

                // Silver Tickets Requirement Pane
                RewardTier silverTier = ticketRewardFeature.GetSilverRewardTier();
                this.SetRewardTierData(silverTier, this.silverTierRewardsTitleLabel, this.silverTierGetMoreGameObject, this.silverTierGetMoreLabel, this.silverRewardAmountLabel, this.silverButton);

                // Gold Tickets Requirement Pane
                RewardTier goldTier = ticketRewardFeature.GetGoldRewardTier();
                this.SetRewardTierData(goldTier, this.goldTierRewardsTitleLabel, this.goldTierGetMoreGameObject, this.goldTierGetMoreLabel, this.goldRewardAmountLabel, this.goldButton);
            }
        }

        /// <summary>
        /// A button is enabled only when the balance covers the cost: 9 tickets against a cost of
        /// 10 disables it, 10 enables it. The get-more object is only ever shown here, when its
        /// text is non-empty. Only Awake hides it.
        /// </summary>
        private void SetRewardTierData(RewardTier rewardTier, UILabel titleLabel, GameObject getMoreGameobject, UILabel getMoreLabel, UILabel rewardAmountLabel, UIButton rewardButton)
        {
            titleLabel.text = rewardTier.rewardTitle;
            if (rewardTier.rewardGetMoreText != string.Empty)
            {
                getMoreGameobject.SetActive(true);
                getMoreLabel.text = rewardTier.rewardGetMoreText;
            }
            // Shows the cost in tickets, not the reward amount.
            rewardAmountLabel.text = rewardTier.rewardCostInTicket.ToString();
            if (this.redeemableTickets < rewardTier.rewardCostInTicket)
            {
                rewardButton.isEnabled = false;
            }
            else
            {
                rewardButton.isEnabled = true;
            }
        }

        /// <summary>
        /// Bound to the tier buttons. Each code is passed unchanged to the feature and to tracking.
        /// </summary>
        public void RedeemBronzeTickets()
        {
            RedeemTicketsForReward("b");
        }

        public void RedeemSilverTickets()
        {
            RedeemTicketsForReward("s");
        }

        public void RedeemGoldTickets()
        {
            RedeemTicketsForReward("g");
        }

        /// <summary>
        /// All three buttons are disabled before the request, so repeated taps cannot send a second
        /// redemption. They come back only when the tier rows are populated again.
        /// </summary>
        private void RedeemTicketsForReward(string rewardTier)
        {
            // No cancelable returned by Wellezo.Casino.Unity.UI.LoadingSpinner.Start();, so don't feel need to cancel it when closing the pane

            if (this.redeemLoadingSpinner == null)
            {
                // Created once and reused for every redeem. OnDestroy disposes it.
                this.redeemLoadingSpinner = new LoadingSpinner(this.loadingSpinnerWidget);
            }

            this.redeemLoadingSpinner.Start();
            bronzeButton.isEnabled = false;
            silverButton.isEnabled = false;
            goldButton.isEnabled = false;

            TicketRewardsFeature ticketRewardFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
            if (ticketRewardFeature == null)
            {
                Singleton<Log>.instance.Error("{0}Feature={1} is null when tried to call Ticket Feature to redeem tickets for reward tier {2}. When user clicks on any reward tier the feature is failed ", "TicketRewardError:", "feature.UnifiedClient.TicketRewardsFeature", rewardTier);
                this.ActivateRewardsClaimFailedGameObject();
            }
            else
            {
                // For Tracking
                claimingRewardTier = rewardTier;
                ticketRewardFeature.RedeemTicketsForTier(rewardTier);
                ticketRewardFeature.TrackRedeemTicketsForRewardsActions(ZTrackConst.Counter.challenge_menu, ZTrackConst.Kingdom.redeem_menu, claimingRewardTier, ZTrackConst.Class.click);
            }
        }

        // Called when ticket Redemption is successful
        private void OnRedeemedRewards(bool success, int chips, int xp, int gold)
        {
            // Stopped on both outcomes.
            if(this.redeemLoadingSpinner != null) redeemLoadingSpinner.Stop();

            if (success == false)
            {
                this.ActivateRewardsClaimFailedGameObject();
            }
            else
            {
                // The reward we get, would either be chips, xp, or gold
                if (chips != 0)
                {
                    // A zero amount means that reward was not granted. Each nonzero amount shows
                    // its anchor and hides the anchors checked before it, so when several are
                    // nonzero the last one checked decides: gold over XP over chips.
                    bronzeRewardAnchorObject.SetActive(true);
                    chipRewardLabel.text = ChipRewardLabelLocKey.ZLocalize();
                    // Chips use dollar-currency formatting, while XP and gold use plain number
                    // formatting.
                    chipRewardAmount.text = StringFormatUtility.FormatLongForDollarCurrency(chips, true);
                    chipRewardLabel.enabled = true;
                    chipRewardAmount.enabled = true;
                }
                else
                {
                    bronzeRewardAnchorObject.SetActive(false);
                    chipRewardLabel.enabled = false;
                    chipRewardAmount.enabled = false;
                }

                // XP
                if (xp != 0)
                {
                    bronzeRewardAnchorObject.SetActive(false);
                    silverRewardAnchorObject.SetActive(true);
                    xpRewardLabel.text = XPRewardLabelLocKey.ZLocalize();
                    xpRewardAmount.text = StringFormatUtility.FormatLong(xp);
                    xpRewardLabel.enabled = true;
                    xpRewardAmount.enabled = true;
                }
                else
                {
                    silverRewardAnchorObject.SetActive(false);
                    xpRewardLabel.enabled = false;
                    xpRewardAmount.enabled = false;
                }

                // Gold
                if (gold != 0)
                {
                    bronzeRewardAnchorObject.SetActive(false);
                    silverRewardAnchorObject.SetActive(false);
                    goldRewardAnchorObject.SetActive(true);
                    goldRewardLabel.text = GoldRewardLabelLocKey.ZLocalize();
                    goldRewardAmount.text = Wellezo.Casino.Utility.StringFormatUtility.FormatLong(gold);
                    goldRewardLabel.enabled = true;
                    goldRewardAmount.enabled = true;
                }
                else
                {
                    goldRewardAnchorObject.SetActive(false);
                    goldRewardLabel.enabled = false;
                    goldRewardAmount.enabled = false;
                }

                // The content label is reused as the success title.
                rewardsScreenContentLabel.text = RewardsSuccessTitleLabelLocKey.ZLocalize();
                rewardsSuccessLabel.text = RewardsSuccessLabelLocKey.ZLocalize();
                claimMoreButtonLabel.text = RedeemTicketsClaimMoreLocKey.ZLocalize();
                redeemRewardsGameObject.SetActive(false);
                rewardClaimedStateGameObject.SetActive(true);
                canClaimAnother = true;
            
                // RenderRedeemRewardsPanel sets these back to true.
                this.SetVfxPlayOnEnable(this.bronzeRewardGenericVfxLoader, false);
                this.SetVfxPlayOnEnable(this.silverRewardGenericVfxLoader, false);
                this.SetVfxPlayOnEnable(this.goldRewardGenericVfxLoader, false);
            }
        }

        /// <summary>
        /// Used both when the feature is missing and when the server reports failure. Only
        /// RenderRedeemRewardsPanel shows the content label again after this.
        /// </summary>
        private void ActivateRewardsClaimFailedGameObject()
        {
            rewardFailLabel.text = RewardsFailureLabelLocKey.ZLocalize();
            backButtonLabel.text = RedeemTicketsGoBackLocKey.ZLocalize();
            rewardsScreenContentLabel.enabled = false;
            redeemRewardsGameObject.SetActive(false);
            rewardClaimedStateGameObject.SetActive(false);
            rewardClaimFailedStateGameObject.SetActive(true);
            canClaimAnother = false;
        }

        /// <summary>
        /// Leaves either the claimed or the failed panel. If the feature is no longer cached,
        /// nothing changes and the current panel stays up.
        /// </summary>
        public void SwitchToRedeemRewardsState()
        {
            TicketRewardsFeature ticketRewardFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
            if (ticketRewardFeature == null)
            {
                return;
            }

            bool isClaimingAnother = this.canClaimAnother;
            RenderRedeemRewardsPanel();

            // track only if user is claiming another ticket, rather than going back from failed state pane, when there is a bad reward claim request
            if (isClaimingAnother == true)
            {
                ticketRewardFeature.TrackRedeemTicketsForRewardsActions(ZTrackConst.Counter.challenge_menu, ZTrackConst.Kingdom.redeem_menu, null, ZTrackConst.Class.claim_another);
            }
        }

        /// <summary>
        /// The effect loaders are not required fields, so missing ones are skipped.
        /// </summary>
        private void SetVfxPlayOnEnable(GenericVFXLoader vfxLoader, bool playOnEnable)
        {
            if (vfxLoader != null)
            {
                vfxLoader.playOnEnable = playOnEnable;
            }
        }
    }
}
