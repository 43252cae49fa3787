/*
 * Drives a button that opens the friend-referral popup once the ReferralsFeature loads, and hides
 * the button if loading fails. Awake subscribes to feature updates, and each load refreshes the
 * reward indicator and may open a popup deferred by an earlier click. When grants are still
 * pending, a click first asks the messaging manager for the pending-grants popup and sets
 * openPopupOnNextRefresh. The referral popup then opens on a later load that reports no pending
 * grants. The loaded popup's starting tab comes from a serialized flag combined with a lever.
 */
namespace Wellezo.Poker.UI.Referrals
{
    using Wellezo.Casino;
    using Wellezo.Casino.Tracking.ZTrack;
    using Wellezo.Casino.Utility;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.UI;
    using Wellezo.Casino.Unity.UI.Popups;
    using Wellezo.Poker.Features.Referrals;
    using Wellezo.Poker.UI.Messaging;
    using UnityEngine;

    public class ReferralsButton : Behavior
    {
        private const string PopupPrefabName = "FriendReferralPopup";
        private const string PendingGrantsEventName = "ReferralsPendingGrants";

        [SerializeField]
        private ToggleObjects rewardStateToggle;

        [SerializeField]
        private bool openRedeemTabFirst;

        /// <summary>
        /// Set only when a click had to show pending grants first; cleared as soon as the deferred
        /// popup is opened.
        /// </summary>
        private bool openPopupOnNextRefresh;

        [SerializeField]
        private string referralFeatureOpenedFrom = string.Empty;

        /// <summary>
        /// Starts as EmptyCancelable so OnDestroy can call Cancel even if Awake never stored a real
        /// request.
        /// </summary>
        private ICancelable featureRequest = EmptyCancelable.Instance;

        public void Awake()
        {
            this.featureRequest = CasinoApp.instance.features.RequestAndSubscribe<ReferralsFeature>(this.OnFeatureLoaded, this.OnFeatureFailure);
        }

        public void OnDestroy()
        {
            this.featureRequest.Cancel();
        }

        public void OnFeatureLoaded(ReferralsFeature feature)
        {
            gameObject.SetActive(true);

            if (this.rewardStateToggle != null)
            {
                // The toggle gets true when no grants are pending and false while some are.
                this.rewardStateToggle.Toggle(!feature.HasPendingGrants());
            }

            // The flag is kept while grants are still pending, so this check repeats on each later
            // load.
            if (this.openPopupOnNextRefresh && !feature.HasPendingGrants())
            {
                this.openPopupOnNextRefresh = false;
                this.OpenReferralsPopup();
            }
        }

        public void OnFeatureFailure(ReferralsFeature feature)
        {
            gameObject.SetActive(false);
        }

        public void OpenReferralsPopup()
        {
            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            if (feature == null)
            {
                Log.instance.Error("ReferralsFeature is null");
                return;
            }

            if (feature.HasPendingGrants())
            {
                AjaxMessagingManager ajaxMessagingManager = CasinoApp.instance.features.GetCached<AjaxMessagingManager>();
                if (ajaxMessagingManager == null)
                {
                    Log.instance.Error("AjaxMessagingManager is null");
                    return;
                }
                ajaxMessagingManager.RequestPopupFromRealTimeEvent(PendingGrantsEventName, string.Empty);
                this.openPopupOnNextRefresh = true;
            }
            else
            {
                PopupFactory.instance.CreatePopup(PopupPrefabName, this.OnReferralsPopupLoaded, false);
            }

            // Only these three strings change the phylum; any other value, including the empty
            // default, leaves whatever phylum the feature already had.
            if (this.referralFeatureOpenedFrom == "settings")
            {
                feature.SetZTrackPhylum(ZTrackConst.Phylum.settings.ToString());
            }
            else if (this.referralFeatureOpenedFrom == "social_center")
            {
                feature.SetZTrackPhylum(ZTrackConst.Phylum.social_center.ToString());
            }
            else if (this.referralFeatureOpenedFrom == "chip_gifts")
            {
                feature.SetZTrackPhylum(ZTrackConst.Phylum.chip_gifts.ToString());
            }

            // Runs after both branches above, so a click that only shows pending grants is still
            // tracked as a share view.
            feature.TrackReferralActions(ZTrackConst.Class.referrals_share, null, ZTrackConst.Genus.view);
        }

        public void OnReferralsPopupLoaded(GameObject popup)
        {
            if (popup == null)
            {
                Log.instance.Error("Referrals popup is null");
                return;
            }

            ReferralsPopup referralsPopup = popup.GetComponent<ReferralsPopup>();
            if (referralsPopup == null)
            {
                Log.instance.Error("ReferralsPopup component is missing from gameobject.");
                return;
            }

            bool redeemTabEnabledLever = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.ReferralsRedeemTab", false);
            // The redeem tab opens first only when both the serialized flag and the lever (false
            // when unset) are true; otherwise the refer tab shows.
            if (this.openRedeemTabFirst && redeemTabEnabledLever)
            {
                referralsPopup.DisplayRedeemTab();
            }
            else
            {
                referralsPopup.DisplayReferTab();
            }
        }
    }
}
