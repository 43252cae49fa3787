/*
 * Shows a popup announcing chips earned from accepted referrals, built from a message payload.
 * InitializeFromData reads the payload's total and claimer list, fills the claimers data source
 * and the labels, then records a referral view; a false return reports the data as unusable. The
 * claim button plays a chip effect and dismisses the popup after a delay. Destroying the popup
 * asks the app to request the ReferralsFeature again.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Poker.Features.Referrals;

namespace Wellezo.Poker.UI.Popups
{
    public class ReferralsClaimersPopup : ZTrackMessagingPopup
    {
        private const string PayloadKey = "payload";

        /// <summary>
        /// Short payload keys: "c" holds the claimer list and "t" the total chips earned.
        /// </summary>
        private const string ClaimersKey = "c";
        private const string TotalEarnedKey = "t";

        private const string TitleLocKey = "incentivizedInviteAccepted.title";
        private const string BodySingularLocKey = "incentivizedInviteAccepted.body.singular";
        private const string BodyPluralLocKey = "incentivizedInviteAccepted.body.plural";

        [RequireField]
        [SerializeField]
        private ReferralsClaimersDataSource dataSource;

        [SerializeField]
        [RequireField]
        private UILabel chipsWonLabel;

        [RequireField]
        [SerializeField]
        private UIButton claimButton;

        [RequireField]
        [SerializeField]
        private string claimVfxPrefabName = "VFX_button_sq_ON_chip_clm";

        /// <summary>
        /// Wait passed to CasinoUtility.InvokeAfterDelay before Dismiss, so the claim effect can
        /// play first.
        /// </summary>
        [SerializeField]
        private long claimAnimationDelay = 1800;

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            CasinoApp.instance.features.Request<ReferralsFeature>(true);
        }

        public override bool InitializeFromData(CheckableDictionary dictionary)
        {
            CheckableDictionary payload = dictionary.GetDictionaryCheckable<CheckableDictionary>(PayloadKey);

            long totalEarned = payload.GetLong(TotalEarnedKey, 0);
            CheckableList claimers = payload.GetArrayCheckable<CheckableList>(ClaimersKey);
            // Both values are required: a zero total (also the fallback when "t" is absent) or an
            // empty claimer list logs the payload and rejects it before any UI is touched.
            if (totalEarned == 0 || claimers.Count == 0)
            {
                Log.instance.Error("ReferralsClaimersPopup msg=\"Invalid payload data\". payload=\"{0}\"", payload.ToString());
                return false;
            }

            this.dataSource.AddClaimers(claimers);

            this.titleLabel.text = TitleLocKey.ZLocalize(totalEarned.FormatLongForShortCurrency());
            // Example: two claimers pick the plural body text, while exactly one picks the
            // singular.
            this.bodyLabel.text = claimers.Count == 1 ? BodySingularLocKey.ZLocalize() : BodyPluralLocKey.ZLocalize();

            this.chipsWonLabel.text = totalEarned.FormatLongForDollarCurrency();

            ReferralsFeature feature = CasinoApp.instance.features.GetCached<ReferralsFeature>();
            // The labels are already filled at this point; a missing cached feature still fails
            // initialization and skips tracking.
            if (feature == null)
            {
                return false;
            }

            feature.SetZTrackPhylum(this.GetPopupCreator());
            feature.TrackReferralActions(ZTrackConst.Class.referrals_claim, null, ZTrackConst.Genus.view, totalEarned, claimers.Count);

            return true;
        }

        public void OnClaimButtonClicked()
        {
            // The callback ignores the spawned instance; the effect is requested at the claim
            // button's transform.
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, this.claimVfxPrefabName, this.claimButton.transform, (prefab) => { });
            CasinoUtility.InvokeAfterDelay(this, claimAnimationDelay, this.Dismiss);
        }
    }
}
