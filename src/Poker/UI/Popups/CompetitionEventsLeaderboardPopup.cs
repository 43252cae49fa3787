/*
 * Builds a leaderboard popup for one competition event. InitForEventId takes the event id and
 * fills three kinds of cells in a fixed order: event config, the user's own progress, then the top
 * leaders. It stops at the first step that fails. A missing feature or missing config dismisses
 * the popup and opens a generic error popup instead. Missing progress or leaderboard data keeps it
 * open with blanked leader cells and an error label. Display and the cancel button each send a
 * ZTrack report, and the cancel flag decides the dismissal result.
 */
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Wellezo.Poker.UI;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class CompetitionEventsLeaderboardPopup : Popup
    {
        /// <summary>
        /// Set only by InitForEventId and read by the display and cancel reports, so it stays 0 if
        /// those run before InitForEventId.
        /// </summary>
        public int eventId { get; private set; }
        
        private ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsLeaderboardPopup).FullName);
        /// <summary>
        /// Becomes true only in OnCancelButtonPressed, and Start resets it to false.
        /// </summary>
        private bool cancelled;
        public const string PrefabName = "CompetitionEventsLeaderboardPopup";
        private const string RowPrefabName = "CompetitionEventsLeaderboardCell";

        [RequireField]
        [SerializeField]
        private DynamicTableCell stationaryDataBinder;
        [SerializeField]
        [RequireField]
        private DynamicTableCell myLeaderDataBinder;
        /// <summary>
        /// Not marked RequireField, so entries may be null. DisplayDefaultTopLeaders skips null
        /// entries, while InitLeaderData treats one as a failure.
        /// </summary>
        [SerializeField]
        private DynamicTableCell[] topLeadersDataBinders;
        [RequireField]
        [SerializeField]
        private CompetitionEventsRankingDataSource rankingDataSource;
        [SerializeField]
        [RequireField]
        private UILabel initialMessage; 
        [RequireField]
        [SerializeField]
        private UILabel errorMessage;
        
        public override void Start()
        {
            base.Start();
            dismissType = PopupDismissType.BlockScreen;
            // Resetting here means a reused popup does not carry a cancel result over from an
            // earlier showing.
            cancelled = false;
        }

        public void InitForEventId(int eventId)
        {
            this.eventId = eventId;
            CompetitionEventsFeature competitionEventsFeature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
            if (competitionEventsFeature == null)
            {
                // Without the feature there is no data to show at all, so the popup closes instead
                // of showing empty cells.
                classLogger.Error("InitForEventId", "CompetitionEventsFeature is not setup", "eventId={0}", this.eventId);
                Dismiss();
                CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
                return;
            }

            if (!this.InitConfigData(competitionEventsFeature))
            {
                classLogger.Error("InitForEventId", "Missing Config feature or its data sources!", "eventId={0}", this.eventId);
                Dismiss();
                CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
                return;
            }

            // From here on, failures leave the popup visible with the error label, and the row
            // prefab pool is not primed.
            if (!this.InitProgressData(competitionEventsFeature))
            {
                DisplayDefaultTopLeaders();
                classLogger.Error("InitForEventId", "Missing Progress feature or its data sources", "eventId={0}", this.eventId);
                errorMessage.gameObject.SetActive(true);
                return;
            }

            if (!this.InitLeaderData(competitionEventsFeature))
            {
                DisplayDefaultTopLeaders();
                classLogger.Error("InitForEventId", "Missing Leaderboard feature or its data sources", "eventId={0}", this.eventId);
                errorMessage.gameObject.SetActive(true);
                return;
            }

            // Reached only when config, progress and leader data all initialized, including the
            // empty-leaderboard case.
            PrefabPoolManager.instance.PrimePool(RowPrefabName, this.PrefabLoadedHandler);
        }

        // Returns true if we have config data
        private bool InitConfigData(CompetitionEventsFeature competitionEventsFeature)
        {
            CompetitionEventsConfigDataSource competitionEventsConfigDataSource = competitionEventsFeature.GetConfigDataSource(eventId);

            // A source whose rawData is null counts the same as no source, because the binder
            // needs the dictionary.
            if (competitionEventsConfigDataSource == null || competitionEventsConfigDataSource.rawData == null)
            {
                return false;
            }
            stationaryDataBinder.InitWithDictionary(competitionEventsConfigDataSource.rawData);
            return true;
        }

        // Returns true if we have progress data
        private bool InitProgressData(CompetitionEventsFeature competitionEventsFeature)
        {
            CompetitionEventsProgressDataSource competitionEventsProgressDataSource = competitionEventsFeature.GetProgressDataSource(eventId);
            if (competitionEventsProgressDataSource == null || competitionEventsProgressDataSource.rawData == null)
            {
                return false;
            }
            myLeaderDataBinder.InitWithDictionary(competitionEventsProgressDataSource.rawData);
            return true;
        }

        // Returns true if we have leader data or if the leaderDataCount is 0
        private bool InitLeaderData(CompetitionEventsFeature competitionEventsFeature)
        {
            // The ranking source must initialize before the leaderboard source is fetched, since
            // the top-leader cells read their rows from it.
            if (!rankingDataSource.InitializeForEvent(eventId))
            {
                return false;
            }
            CompetitionEventsLeaderboardDataSource competitionEventsLeaderboardDataSource = competitionEventsFeature.GetLeaderboardDataSource(eventId);
            if (competitionEventsLeaderboardDataSource == null)
            {
                return false;
            }
            // An event with no entries yet still succeeds: it shows the initial message and blank
            // cells rather than the error label.
            if (competitionEventsLeaderboardDataSource.leaderboardDataCount == 0)
            {
                initialMessage.gameObject.SetActive(true);
                DisplayDefaultTopLeaders();
            }
            else
            {
                // Binder i gets the leader at index i. With three binders, indices 0, 1 and 2 are
                // requested. If binder 1 is null, binder 0 is already filled when false is
                // returned, and the caller then blanks every non-null binder.
                for (int i = 0, numTopLeaders = topLeadersDataBinders.Length; i < numTopLeaders; i++)
                {
                    if (topLeadersDataBinders[i] == null)
                    {
                        return false;
                    }
                    topLeadersDataBinders[i].InitWithDictionary(rankingDataSource.GetTopLeaderAtIndex(i));
                }
            }
            return true;
        }

        private void DisplayDefaultTopLeaders()
        {
            foreach (DynamicTableCell leaderItem in topLeadersDataBinders)
            {
                if (leaderItem != null)
                {
                    // Passing null instead of a dictionary is how each leader cell is reset when
                    // there is no leader data for it.
                    leaderItem.InitWithDictionary(null);
                }
            }
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            // Both early returns below skip the view report entirely but still complete the
            // display.
            CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
            if (feature == null)
            {
                classLogger.Error("OnDisplayed", "CompetitionEventsLeaderboardDataSource is null");
                return PopupDisplayedEventArgs.EmptyInstance;
            }

            CompetitionEventsLeaderboardDataSource leaderboardDataSource = feature.GetLeaderboardDataSource(eventId);
            if (leaderboardDataSource == null)
            {
                classLogger.Error("OnDisplayed", "CompetitionEventsLeaderboardDataSource is null");
                return PopupDisplayedEventArgs.EmptyInstance;
            }
            // The view report carries the event type as phylum, the user's raw score string as
            // value and the leaderboard rank as milestone.
            string pointsString = feature.GetUserProgressRawScoreAsZTrackString(eventId);
            string type = feature.GetEventTypeAsZtrackString(eventId);
            int rank = leaderboardDataSource.myRank;
            CompetitionEventsFeature.GetEventZTrackReportForId(eventId).KingdomStrict(ZTrackConst.Kingdom.leaderboard).PhylumStrict(type).GenusStrict(ZTrackConst.Genus.view).ValueStrict(pointsString).MilestoneStrict(rank).Report();

            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // Only the cancel button sets cancelled. Any other dismissal, including the error
            // paths in InitForEventId, reports 0.
            return new PopupDismissedEventArgs(cancelled ? 1 : 0);
        }

        public void OnCancelButtonPressed()
        {
            CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
            // Stays empty when the feature is missing, so the close report is still sent, just
            // without a score. Unlike the view report, it has no phylum.
            string pointsString = string.Empty;
            if (feature != null)
            {
                pointsString = feature.GetUserProgressRawScoreAsZTrackString(eventId);
            }
            CompetitionEventsFeature.GetEventZTrackReportForId(eventId).KingdomStrict(ZTrackConst.Kingdom.leaderboard).GenusStrict(ZTrackConst.Genus.close).ValueStrict(pointsString).Report();
            // Set before Dismiss so the flag is already true for any dismissal handling that
            // Dismiss triggers, which makes OnDismissed return 1.
            cancelled = true;
            Dismiss();
        }

        #region PrefabPool loaded handler

        /// <summary>
        /// Callback passed to PrimePool. It only logs when the row prefab could not be loaded and
        /// does nothing with a loaded prefab.
        /// </summary>
        protected void PrefabLoadedHandler(GameObject prefab)
        {
            if (prefab == null)
            {
                classLogger.Warning("PrefabLoadedHandler", "Could not find prefab", "prefab={0}", RowPrefabName);
            }
        }

        #endregion
    }
}
