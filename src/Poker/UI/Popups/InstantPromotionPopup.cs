/*
 * Shows a league instant-promotion message with a badge animation through the tiers named in the
 * payload, and reports views and clicks to ZTrack. InitializeFromData must succeed first. It
 * validates the payload and fills in the animation steps, tier index, goal and new tier name; on
 * any failure it logs, dismisses and returns false before base initialization. OnDisplayed later
 * reads those fields to fill the labels, start the animation and send the view event.
 * OnConfirmPressed clears the feature's new state and closes the popup.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.Message;
using Wellezo.Poker.UI.LeaguesV2;
using Wellezo.Poker.UI.Messaging;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class InstantPromotionPopup : ZTrackMessagingPopup, IMessageInitializable
    {
        private const string TierKey = "tier";
        private const string GoalKey = "surpassedGoal";
        private const string RewardKey = "reward";
        private const string TopTierKey = "topTier";
        private const string TierInfoKey = "tiersInfo";
        private const string TierInfoNameSubKey = "n";
        private const string TierInfoLocalizedNameSubKey = "l";

        [SerializeField]
        [RequireField]
        private UILabel rewardLabel;

        [SerializeField]
        [RequireField]
        private TierChangeBadgeAnimator animator;

        // LocKeys
        [SerializeField]
        private string instantPromotionTitleLocKey = "leaguev2.instantpromotion.title";
        [SerializeField]
        private string instantPromotionBodyLocKey = "leaguev2.instantpromotion.body";
        [SerializeField]
        private string instantPromotionTopTierBodyLocKey = "leaguesv2.instantpromotion.toptier.body";

        /// <summary>
        /// Kept from InitializeFromData so OnDisplayed can read the reward and topTier later.
        /// </summary>
        private CheckableDictionary payload;
        private int userTier;
        private long surpassedGoal;
        private string newTierName;
        /// <summary>
        /// Holds one step per tiersInfo entry, in payload order. Shown code only appends to it.
        /// </summary>
        private List<TierChangeBadgeAnimatorStep> animationStepList = new List<TierChangeBadgeAnimatorStep>();

        public bool InitializeFromData(CheckableDictionary data)
        {
            payload = data.GetDictionaryCheckable<CheckableDictionary>("payload");
            try
            {
                // Each required key is checked in turn, and the first missing one is logged by
                // name. The tier key is not checked here and is read with a strict getter further
                // down.
                if (!payload.Contains(GoalKey))
                {
                    LogAndDismiss(GoalKey);
                    return false;
                }

                if (!payload.Contains(RewardKey))
                {
                    LogAndDismiss(RewardKey);
                    return false;
                }

                if (!payload.Contains(TierInfoKey))
                {
                    LogAndDismiss(TierInfoKey);
                    return false;
                }

                if (!payload.Contains(TopTierKey))
                {
                    LogAndDismiss(TopTierKey);
                    return false;
                }

                CheckableList tierInfoList = payload.GetArrayCheckableStrict<CheckableList>(TierInfoKey);
                // Every entry is read for both "n" and "l" strings. Any exception thrown from here
                // down to the tier-name lookup is caught below, which logs, dismisses and returns
                // false.
                for (int i = 0, count = tierInfoList.Count; i < count; ++i)
                {
                    CheckableDictionary tierInfoToUse = tierInfoList.GetDictionaryCheckableStrict<CheckableDictionary>(i);

                    string tierName = tierInfoToUse.GetStringStrict(TierInfoNameSubKey);
                    string localizedTierName = tierInfoToUse.GetStringStrict(TierInfoLocalizedNameSubKey);

                    animationStepList.Add(new TierChangeBadgeAnimatorStep(tierName, localizedTierName));
                }

                // The feature is looked up by its cache key. Without it, or without a current
                // tier, the tier index cannot be validated, so the popup closes.
                LeaguesV2Feature feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature> ("feature.UnifiedClient.LeaguesV2Feature");
                if (feature == null)
                {
                    Log.instance.Error("InstantPromotionPopup: InitializeFromData called without a loaded LeaguesFeature");
                    Dismiss();
                    return false;
                }

                if (feature.model.currentTier == null)
                {
                    Log.instance.Error("InstantPromotionPopup: InitializeFromData called, but there is no tier data");
                    Dismiss();
                    return false;
                }

                surpassedGoal = payload.GetLongStrict(GoalKey);
                userTier = payload.GetIntStrict(TierKey);
                // The tier must index the feature's tier list: with 5 tiers, values 0 to 4 pass,
                // while 5 or -1 dismiss.
                if (userTier < 0 || userTier >= feature.model.tiers.Count)
                {
                    Log.instance.Error("InstantPromotionPopup: InitializeFromData invalid tier={0} count={1}", userTier, feature.model.tiers.Count);
                    Dismiss();
                    return false;
                }

                // The last tiersInfo entry supplies the localized name of the tier reached, for
                // example index 2 of three entries, and is used in the title and body.
                CheckableDictionary tierDictionary = tierInfoList.GetDictionaryCheckableStrict<CheckableDictionary>(tierInfoList.Count - 1);

                newTierName = tierDictionary.GetStringStrict(TierInfoLocalizedNameSubKey);

            }
            catch (System.Exception e)
            {
                Log.instance.Error("InstantPromotionPopup.InitializeFromData Failed: Exception=\"{0}\"", e);
                Dismiss();
                return false;
            }

            // An empty tiersInfo list leaves nothing for the animator to play, so the popup is
            // rejected.
            if (animationStepList.Count == 0)
            {
                Log.instance.Error("InstantPromotionPopup.InitializeFromData No tier animations specified");
                Dismiss();
                return false;
            }

            // Base initialization gets the full message data, and only after every check has
            // passed.
            base.InitializeFromData(data);
            return true;
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            string goal = StringFormatUtility.FormatLongForDollarCurrency(surpassedGoal);
            // A missing reward reads as 0, which hides the reward label even though its text is
            // still set to "0".
            uint reward = payload.GetUnsignedInt(RewardKey, 0);

            titleLabel.text = instantPromotionTitleLocKey.ZLocalize(newTierName);
            // topTier selects the top-tier body. Both bodies take the dollar-formatted goal and
            // the new tier name.
            bodyLabel.text = payload.GetBool(TopTierKey, false) ? instantPromotionTopTierBodyLocKey.ZLocalize(goal, newTierName) : instantPromotionBodyLocKey.ZLocalize(goal, newTierName);

            rewardLabel.gameObject.SetActive(reward != 0);
            rewardLabel.text = reward.ToString();
            
            animator.SetupAndPlayAnimation(animationStepList);

            TrackPopupView();

            return base.OnDisplayed();
        }

        private void LogAndDismiss(string errorKey)
        {
            Log.instance.Error("InstantPromotionPopup.InizializeFromData: CheckableDictionary instance does not contain an entry for key={0}", errorKey);
            Dismiss();
        }

        protected override void OnAutoDismiss()
        {
            base.OnAutoDismiss();
        }

        public void OnConfirmPressed()
        {
            RegisterPopupOnAccept();
            // Looked up without the cache key used in InitializeFromData. If it is absent, the
            // popup is still dismissed without touching the feature.
            LeaguesV2Feature feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (feature != null)
            {
                // The new flag is cleared before refreshing, so the refresh runs against the
                // updated model.
                feature.model.newState = false;
                feature.RefreshFeature();
            }
            Dismiss();
        }

        private string GetPhylum()
        {
            // The table screen is checked before the lobby. Outside both, the popup's own ZTrack
            // phylum is used as the kingdom.
            if (BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.AtTableScreen())
            {
                return ZTrackConst.Kingdom.table.ToString();
            }

            if (BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.AtLobbyScreen())
            {
                return ZTrackConst.Kingdom.center.ToString();
            }
            
            return GetZTrackPhylum();
        }

        private void TrackPopupView()
        {
            // Uses the same fields as TrackButtonPress except the genus, which is view here and
            // click there. The family is the tier index from the payload.
            ZTrackReport report = new ZTrackReport();
            report.Counter(ZTrackConst.Counter.leaguesv2);
            report.KingdomStrict(GetPhylum());
            report.Class("instant");
            report.Family(userTier);
            report.Genus(ZTrackConst.Genus.view);
            report.Report();
        }

        public void TrackButtonPress()
        {
            ZTrackReport report = new ZTrackReport();
            report.Counter(ZTrackConst.Counter.leaguesv2);
            report.KingdomStrict(GetPhylum());
            report.Class("instant");
            report.Family(userTier);
            report.Genus(ZTrackConst.Genus.click);
            report.Report();
        }
    }
}
