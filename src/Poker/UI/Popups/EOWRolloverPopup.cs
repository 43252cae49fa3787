/*
 * Shows the end-of-week league result: promotion, keeping the same tier, or demotion.
 * InitializeFromData reads the message payload and checks that the rank and reward keys are
 * present. It turns the tier info list into badge animation steps and caches the tier, score and
 * top-tier flag; any failure logs, dismisses and returns false. OnDisplayed builds the title,
 * body, tier message and reward text from the cached values, starts the badge animation and
 * reports a view event. Confirming reports a click, clears the leagues feature's new state and
 * dismisses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.Message;
using Wellezo.Poker.UI.LeaguesV2;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Popups
{
    public class EOWRolloverPopup : ZTrackMessagingPopup, IMessageInitializable
    {
        public const string Channel = "EOWRolloverPopup";

        private const string PrevTierKey = "prevTier";
        private const string TierKey = "tier";
        private const string RankKey = "rank";
        private const string ScoreKey = "score";
        private const string RewardKey = "reward";
        private const string HighestTierKey = "topTier";
        private const string TierInfoKey = "tiersInfo";
        private const string TierInfoNameSubKey = "n";
        private const string TierInfoLocalizedNameSubKey = "l";

        [RequireField]
        [SerializeField]
        private UILabel tierMessage;

        [SerializeField]
        [RequireField]
        private UILabel rewardLabel;

        [SerializeField]
        [RequireField]
        private TierChangeBadgeAnimator animator;

        [SerializeField]
        private string promotionTitleLocKey = "leaguev2.endofweek.promotion.title";

        [SerializeField]
        private string promotionBodyLocKey = "leaguev2.endofweek.promotion.body";

        [SerializeField]
        private string demotionTitleLocKey = "leaguev2.endofweek.demotion.title";

        [SerializeField]
        private string demotionBodyLocKey = "leaguev2.endofweek.demotion.body";

        [SerializeField]
        private string safeTitleLocKey = "leaguesv2.endofweek.safe.title";

        [SerializeField]
        private string safeBodyLocKey = "leaguesv2.endofweek.safe.body";

        [SerializeField]
        private string tierMessageLowerKey = "leaguev2.endofweek.tiermessage.lower";

        [SerializeField]
        private string tierMessageTopKey = "leaguev2.endofweek.tiermessage.top";

        /// <summary>
        /// Filled in payload order; the last entry supplies the tier name used in the title and
        /// body texts.
        /// </summary>
        private List<TierChangeBadgeAnimatorStep> animationStepList = new List<TierChangeBadgeAnimatorStep>();

        private int prevTier;
        private int userTier;
        private long userScore;
        private string userTierName;
        private bool isHighestTier;

        /// <summary>
        /// Kept after initialization so OnDisplayed can read rank and reward from it.
        /// </summary>
        private CheckableDictionary payload;

        public bool InitializeFromData(CheckableDictionary data)
        {
            payload = data.GetDictionaryCheckable<CheckableDictionary>("payload");
            // Any exception from the payload reads below is caught, logged, and turned into a
            // dismissal with a false return.
            try
            {
                // Rank and reward are only checked for presence here; their values are read later,
                // with defaults, in OnDisplayed.
                if (!payload.Contains(RankKey))
                {
                    LogAndDismiss(RankKey);
                    return false;
                }

                if (!payload.Contains(RewardKey))
                {
                    LogAndDismiss(RewardKey);
                    return false;
                }

                // parse tier info json
                CheckableList tierInfoList = payload.GetArrayCheckableStrict<CheckableList>(TierInfoKey);
                int tierInfoListCount = tierInfoList.Count;

                // iterate through list
                // convert json dictionaries to TierChangeBadgeAnimatorStep
                for (int i = 0; i < tierInfoListCount; i++)
                {
                    CheckableDictionary tierInfoDictionary = tierInfoList.GetDictionaryCheckableStrict<CheckableDictionary>(i);
                    string nameValue = tierInfoDictionary.GetStringStrict(TierInfoNameSubKey);
                    string localizedNameValue = tierInfoDictionary.GetStringStrict(TierInfoLocalizedNameSubKey);
                    animationStepList.Add(new TierChangeBadgeAnimatorStep(nameValue, localizedNameValue));
                }

                isHighestTier = payload.GetBoolStrict(HighestTierKey);
                prevTier = payload.GetIntStrict(PrevTierKey);
                userTier = payload.GetIntStrict(TierKey);
                userScore = payload.GetLongStrict(ScoreKey);

                // With an empty list the name stays unset, but the count check after the catch
                // rejects that case anyway.
                if (tierInfoListCount > 0)
                {
                    userTierName = animationStepList[tierInfoListCount - 1].tierDisplayName;
                }
            }
            catch (Exception exception)
            {
                Singleton<Log>.instance.Error("EOWRolloverPopup.InitializeFromData failed message=\"{0}\"", exception.Message);
                Dismiss();
                return false;
            }

            // An empty tiersInfo list parses without error, so it is rejected here as a separate
            // case.
            if (animationStepList.Count == 0)
            {
                Singleton<Log>.instance.Error("EOWRolloverPopup.InitializeFromData No tier animations specified");
                Dismiss();
                return false;
            }

            // Base initialization runs only after every field has been read successfully.
            base.InitializeFromData(data);
            return true;
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            // If a value cannot be read, the rank falls back to an empty string and the reward to
            // zero.
            string rank = payload.GetString(RankKey, string.Empty);
            uint rewardValue = payload.GetUnsignedInt(RewardKey, 0);

            // For example, prevTier 2 and userTier 3 give 1, which selects the promotion texts.
            // Equal tiers give 0 and the safe texts, and any negative value selects demotion.
            int difference = userTier - prevTier;
            string formattedScore = StringFormatUtility.FormatLong(userScore);

            // title and body
            if (difference >= 1)
            {
                // Only the promotion title takes the new tier name as an argument.
                titleLabel.text = promotionTitleLocKey.ZLocalize(userTierName);
            }
            else if (difference == 0)
            {
                titleLabel.text = safeTitleLocKey.ZLocalize();
            }
            else
            {
                titleLabel.text = demotionTitleLocKey.ZLocalize();
            }
            
            if (difference >= 1)
            {
                // All three bodies receive the same rank, formatted score and tier name arguments.
                bodyLabel.text = promotionBodyLocKey.ZLocalize(rank, formattedScore, userTierName);
            }
            else if (difference == 0)
            {
                bodyLabel.text = safeBodyLocKey.ZLocalize(rank, formattedScore, userTierName);
            }
            else
            {
                bodyLabel.text = demotionBodyLocKey.ZLocalize(rank, formattedScore, userTierName);
            }

            // tier message
            tierMessage.text = isHighestTier
                ? tierMessageTopKey.ZLocalize()
                : tierMessageLowerKey.ZLocalize();

            // reward
            rewardLabel.gameObject.SetActive(rewardValue != 0);
            // The label is hidden when the reward is zero, though its text is still set.
            rewardLabel.text = rewardValue.ToString();

            animator.SetupAndPlayAnimation(animationStepList);
            // The view event is sent every time the popup is displayed.
            TrackPopupView();
            return base.OnDisplayed();
        }

        /// <summary>
        /// Used for the required-key checks; the missing key name goes into the log message.
        /// </summary>
        private void LogAndDismiss(string errorKey)
        {
            Singleton<Log>.instance.Error("EOWRolloverPopup.UpdateFromDictionary: CheckableDictionary instance does not contain an entry for key={0}", errorKey);
            Dismiss();
        }

        protected override void OnAutoDismiss()
        {
            base.OnAutoDismiss();
        }

        public void OnConfirmPressed()
        {
            // The accept registration and click event are sent before the feature is touched and
            // the popup is closed.
            RegisterPopupOnAccept();
            TrackButtonPress();
            LeaguesV2Feature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            // Runs only when the leagues feature is cached; otherwise the popup simply dismisses.
            if (leaguesFeature != null)
            {
                leaguesFeature.model.newState = false;

                leaguesFeature.RefreshFeature();
            }
            Dismiss();
        }

        /// <summary>
        /// Uses the same tier arithmetic as OnDisplayed: a negative difference gives "demoted", a
        /// positive one "promoted", and zero "safe".
        /// </summary>
        private string GetStatClass()
        {
            int difference = userTier - prevTier;

            if (difference < 0)
            {
                return "demoted";
            }

            if (difference > 0)
            {
                return "promoted";
            }

            return "safe";
        }

        /// <summary>
        /// The table screen and the lobby screen map to fixed kingdom names; any other screen falls
        /// back to the base class value.
        /// </summary>
        private string GetPhylum()
        {
            if (Wellezo.Casino.Unity.BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.AtTableScreen())
            {
                return ZTrackConst.Kingdom.table.ToString();
            }

            if (Wellezo.Casino.Unity.BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.AtLobbyScreen())
            {
                return ZTrackConst.Kingdom.center.ToString();
            }

            return GetZTrackPhylum();
        }

        private void TrackPopupView()
        {
            // This report and the one in TrackButtonPress share counter, kingdom, class and tier
            // family. They differ only in genus: view here, click there.
            ZTrackReport ztrack = new ZTrackReport();
            ztrack.Counter(ZTrackConst.Counter.leaguesv2);
            ztrack.KingdomStrict(GetPhylum());
            ztrack.Class(GetStatClass());
            ztrack.Family(userTier);
            ztrack.Genus(ZTrackConst.Genus.view);
            ztrack.Report();
        }

        public void TrackButtonPress()
        {
            ZTrackReport ztrack = new ZTrackReport();
            ztrack.Counter(ZTrackConst.Counter.leaguesv2);
            ztrack.KingdomStrict(GetPhylum());
            ztrack.Class(GetStatClass());
            ztrack.Family(userTier);
            ztrack.Genus(ZTrackConst.Genus.click);
            ztrack.Report();
        }
    }
}
