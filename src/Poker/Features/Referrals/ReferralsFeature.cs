/*
 * Loads the referral configuration with one ajax call and serves it through typed getters.
 * GetRequest supplies GetReferralsConfigRequest. ValidateResponse requires twelve string keys to
 * be non-empty and two flag keys to be present. HandleSuccess replaces configData and finishes
 * initialization with true, while HandleFailure finishes it with false. Until a successful
 * response, the getters return empty strings or false from the initially empty dictionary.
 * TrackReferralActions fires ZTrack flow events using the phylum set through SetZTrackPhylum.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.Features.Referrals
{
[CasinoFeature("feature.UnifiedClient.Referrals")]
public sealed class ReferralsFeature : AjaxFeature
{
        /**
         * feature name % feature channel
         */
        public const string Name = "feature.UnifiedClient.Referrals";

        /// <summary>
        /// Response keys shared by ValidateResponse and the getters. Changing one must keep both in
        /// step.
        /// </summary>
        private const string ReferralCodeKey = "c";
        private const string RewardsTopLocKey = "rt";
        private const string RewardsBottomLocKey = "rb";
        private const string TermsAndConditionsLocKey = "tc";
        private const string SharingTitleLocKey = "st";
        private const string SharingMainLocKey = "sm";
        private const string EmailSubjectLocKey = "es";
        private const string EmailLinkKey = "el";
        private const string TextLinkKey = "tl";
        private const string NativeShareLinkKey = "nl";
        private const string CopyLinkKey = "cl";
        private const string RedeemUnlockedKey = "u";
        private const string RedeemLockedMessageKey = "lm";
        private const string HasPendingGrantsKey = "pg";
        /// <summary>
        /// The native-share-only flag is not checked in ValidateResponse, so a response without it
        /// still passes and UseNativeShareOnly returns false.
        /// </summary>
        private const string NativeShareOnlyKey = "ns";

        public const string ErrorPrefix = "ReferralsTaxonomyError:";

        /// <summary>
        /// Stays null until SetZTrackPhylum is called. Tracking passes whatever value is set here.
        /// </summary>
        private string ZTrackPhylum;

        /// <summary>
        /// Starts empty rather than null, so the getters are usable before or without a successful
        /// load.
        /// </summary>
        private CheckableDictionary configData = new CheckableDictionary();

        public string GetReferralCode()
        {
            return configData.GetString(ReferralCodeKey, string.Empty);
        }

        public string GetRewardsTopLoc()
        {
            return configData.GetString(RewardsTopLocKey, string.Empty);
        }

        public string GetRewardsBottomLoc()
        {
            return configData.GetString(RewardsBottomLocKey, string.Empty);
        }

        public string GetTermsAndConditionsLoc()
        {
            return configData.GetString(TermsAndConditionsLocKey, string.Empty);
        }

        public string GetSharingTitleLoc()
        {
            return configData.GetString(SharingTitleLocKey, string.Empty);
        }

        public string GetSharingMainLoc()
        {
            return configData.GetString(SharingMainLocKey, string.Empty);
        }

        public string GetEmailSubjectLoc()
        {
            return configData.GetString(EmailSubjectLocKey, string.Empty);
        }

        public string GetEmailLink()
        {
            return configData.GetString(EmailLinkKey, string.Empty);
        }

        public string GetTextLink()
        {
            return configData.GetString(TextLinkKey, string.Empty);
        }

        public string GetNativeShareLink()
        {
            return configData.GetString(NativeShareLinkKey, string.Empty);
        }

        public string GetCopyLink()
        {
            return configData.GetString(CopyLinkKey, string.Empty);
        }

        public bool IsRedeemUnlocked()
        {
            return configData.GetBool(RedeemUnlockedKey, false);
        }

        public string GetRedeemLockedMessage()
        {
            return configData.GetString(RedeemLockedMessageKey, string.Empty);
        }

        public bool HasPendingGrants()
        {
            return configData.GetBool(HasPendingGrantsKey, false);
        }

        public bool UseNativeShareOnly()
        {
            return configData.GetBool(NativeShareOnlyKey, false);
        }

        protected override AjaxRequest GetRequest()
        {
            return new GetReferralsConfigRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            var data = response.responseData;

            // A null default makes a missing key fail the same way as an empty string. The two
            // flags only need to exist, whatever their values.
            return !string.IsNullOrEmpty(data.GetString(ReferralCodeKey, null))
                && !string.IsNullOrEmpty(data.GetString(RewardsTopLocKey, null))
                && !string.IsNullOrEmpty(data.GetString(RewardsBottomLocKey, null))
                && !string.IsNullOrEmpty(data.GetString(TermsAndConditionsLocKey, null))
                && !string.IsNullOrEmpty(data.GetString(SharingTitleLocKey, null))
                && !string.IsNullOrEmpty(data.GetString(SharingMainLocKey, null))
                && !string.IsNullOrEmpty(data.GetString(EmailSubjectLocKey, null))
                && !string.IsNullOrEmpty(data.GetString(EmailLinkKey, null))
                && !string.IsNullOrEmpty(data.GetString(TextLinkKey, null))
                && !string.IsNullOrEmpty(data.GetString(NativeShareLinkKey, null))
                && !string.IsNullOrEmpty(data.GetString(CopyLinkKey, null))
                && !string.IsNullOrEmpty(data.GetString(RedeemLockedMessageKey, null))
                && data.Contains(RedeemUnlockedKey)
                && data.Contains(HasPendingGrantsKey);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // The whole response dictionary replaces the config, so keys not listed in
            // ValidateResponse are kept as well.
            configData = response.responseData;
            FinishInitialization(true);
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            FinishInitialization(false);
        }

        #region Tracking

        /// <summary>
        /// Callers provide class, family, genus and optional value and milestone. The counter,
        /// kingdom and phylum are fixed here.
        /// </summary>
        public void TrackReferralActions(object trackClass, object family, object genus, object value = null, object milestone = null)
        {
            // get the user
            var user = CasinoApp.instance.user;
            // Without a user, or without poker user data, no report is sent.
            if (user == null)
            {
                Log.instance.Error("{0} user was null in TrackReferralActions. Failed to fire stats", ErrorPrefix);
                return;
            }

            var pokerUserData = user.userData as PokerUserData;
            if (pokerUserData == null)
            {
                Log.instance.Error("{0} PokerUserData was null in TrackReferralActions. Failed to fire stats", ErrorPrefix);
                return;
            }

            // This reads the field set by SetZTrackPhylum, so that setter should be called before
            // tracking.
            var zTrackPhylum = GetZTrackPhylum();

            var trackReport = new ZTrackReport();

            trackReport.Counter(ZTrackConst.Counter.flow);
            trackReport.Kingdom(ZTrackConst.Kingdom.popup_dialog);
            trackReport.Phylum(zTrackPhylum);
            trackReport.Class(trackClass);

            trackReport.Family(family);
            trackReport.Genus(genus);
            trackReport.Value(value);
            // When no milestone is given, the user's total chips are sent as a string through
            // MilestoneStrict. Otherwise the given object goes through Milestone.
            if (milestone == null)
            {
                // set milestone to be the current user's balance
                trackReport.MilestoneStrict(pokerUserData == null ? null : pokerUserData.totalChips.ToString());
            }
            else
            {
                trackReport.Milestone(milestone);
            }

            // The report is sent only after every field has been filled in.
            trackReport.Report();
        }

        #endregion Tracking

        #region Getters/Setters

        public string GetZTrackPhylum()
        {
            return ZTrackPhylum;
        }

        public void SetZTrackPhylum(string phylum)
        {
            ZTrackPhylum = phylum;
        }

        #endregion Getters/Setters
    }
}
