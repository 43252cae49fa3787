/*
 * Runs the first-time introduction popup for the LeaguesV2 feature. On display it fills its title,
 * three heading and body pairs and its button from localization keys, then records a view stat.
 * Confirming registers the acceptance, asks the feature system for the messaging manager so a
 * follow-up popup is requested through a real-time-event trigger, records a learn click and
 * dismisses; cancelling only records a close click. Every stat goes through TrackFtueStat, which
 * takes the current tier from the cached LeaguesV2Feature.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.UI.Messaging;

namespace Wellezo.Poker.UI.Popups
{
    public class LeaguesV2FtuePopup : ZTrackMessagingPopup
    {
        /// <summary>
        /// Passed as the event of the real-time trigger built in OnMessagingManagerInitialized, so
        /// the messaging manager can pick the popup tied to confirming this introduction.
        /// </summary>
        private const string ConfirmLeaguesV2FTUEEventName = "OnConfirmLeaguesV2FTUE";

        [SerializeField]
        private UILabel competeTitle;

        [SerializeField]
        private UILabel competeLabel;

        [SerializeField]
        private UILabel advanceTitle;

        [SerializeField]
        private UILabel advanceLabel;

        [SerializeField]
        private UILabel winTitle;

        [SerializeField]
        private UILabel winLabel;

        [SerializeField]
        private UILabel buttonLabel;

        /// <summary>
        /// These two are private and not marked SerializeField, so Unity does not serialize them
        /// and they always keep these values, unlike the localization keys below.
        /// </summary>
        private string leaguesV2FtuePhylum = "ftue_intro_pop_up";
        private string leaguesV2FtueLearnClass = "learn";

        /// <summary>
        /// The keys are serialized, so a prefab can override them; the defaults here apply only
        /// when it does not.
        /// </summary>
        [SerializeField]
        private string leaguesV2FtueTitleKey = "leaguesv2.ftue.title";

        [SerializeField]
        private string leaguesV2FtueCompeteTitleKey = "leaguesv2.ftue.compete.title";

        [SerializeField]
        private string leaguesV2FtueCompeteLabelKey = "leaguesv2.ftue.compete.label";

        [SerializeField]
        private string leaguesV2FtueAdvanceTitleKey = "leaguesv2.ftue.advance.title";

        [SerializeField]
        private string leaguesV2FtueAdvanceLabelKey = "leaguesv2.ftue.advance.label";

        [SerializeField]
        private string leaguesV2FtueWinTitleKey = "leaguesv2.ftue.win.title";

        [SerializeField]
        private string leaguesV2FtueWinLabelKey = "leaguesv2.ftue.win.label";

        [SerializeField]
        private string leaguesV2FtueLearnMoreButtonLabelKey = "leaguesv2.ftue.button.label";

        protected override Wellezo.Casino.Unity.UI.Popups.PopupDisplayedEventArgs OnDisplayed()
        {
            // titleLabel is inherited from the base popup, unlike the other labels which are wired
            // up on this class.
            titleLabel.text = leaguesV2FtueTitleKey.ZLocalize();
            competeTitle.text = leaguesV2FtueCompeteTitleKey.ZLocalize();
            competeLabel.text = leaguesV2FtueCompeteLabelKey.ZLocalize();
            advanceTitle.text = leaguesV2FtueAdvanceTitleKey.ZLocalize();
            advanceLabel.text = leaguesV2FtueAdvanceLabelKey.ZLocalize();
            winTitle.text = leaguesV2FtueWinTitleKey.ZLocalize();
            winLabel.text = leaguesV2FtueWinLabelKey.ZLocalize();
            buttonLabel.text = leaguesV2FtueLearnMoreButtonLabelKey.ZLocalize();
            // The view stat passes no class, so the report gets the default empty class.
            TrackFtueStat(ZTrackConst.Genus.view);
            return base.OnDisplayed();
        }

        public void OnConfirmPressed()
        {
            RegisterPopupOnAccept();
            // The popup request happens in a callback once the messaging manager is available, so
            // it can arrive after Dismiss below has run.
            OpenLeagueCenter();
            TrackFtueStat(ZTrackConst.Genus.click, leaguesV2FtueLearnClass);
            Dismiss();
        }

        public void OnCancelPressed()
        {
            TrackFtueStat(ZTrackConst.Genus.click, Wellezo.Casino.Tracking.ZTrack.ZTrackConst.Class.close.ToString());
        }

        private void OpenLeagueCenter()
        {
            CasinoApp.instance.features.Request<AjaxMessagingManager>(OnMessagingManagerInitialized, OnMessagingManagerFailed);
        }

        private void OnMessagingManagerFailed()
        {
            Singleton<Log>.instance.Error("Error in LeaguesV2FTUE::OnMessagingManagerFailed: feature not loaded correctly!");
        }
        
        private void OnMessagingManagerInitialized(AjaxMessagingManager messagingManager)
        {
            // The trigger carries the confirm event name; the manager then looks up a popup from
            // it.
            MessagingTrigger messagingTrigger = new MessagingTrigger(MessagingTrigger.TriggerType.RealTimeEvent, false, "any", "any", LeaguesV2FtuePopup.ConfirmLeaguesV2FTUEEventName);
            messagingManager.RequestPopupFromTrigger(messagingTrigger);
        }

        private void TrackFtueStat(ZTrackConst.Genus statGenus, string statClass = "")
        {
            LeaguesV2Feature feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
            // A missing feature is logged but the stat is still sent, with a null family in place
            // of the tier.
            if (feature == null)
            {
                Singleton<Log>.instance.Error("LeaguesV2FtuePopup: TrackFtueStat called without a loaded LeaguesFeature");
            }

            ZTrackReport report = new ZTrackReport();
            report.Counter(ZTrackConst.Counter.leaguesv2);
            report.KingdomStrict(ZTrackConst.Kingdom.lobby);
            report.Phylum(leaguesV2FtuePhylum);
            report.Class(statClass);
            // Family is the current tier index as text, so tier index 2 reports "2".
            report.FamilyStrict(feature == null ? null : feature.model.currentTierIndex.ToString());
            report.Genus(statGenus);
            report.Report();
        }
    }
}
