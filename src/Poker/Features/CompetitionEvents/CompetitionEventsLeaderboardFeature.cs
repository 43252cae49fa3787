/*
 * Fetches a competition leaderboard over Ajax and splits it into two display lists. GetRequest
 * supplies the request. ValidateResponse rejects a response that lacks data, lacks the leader
 * array or carries a non-zero error code, and reports that code to ZTrack. HandleFailure and
 * HandleSuccess both end by calling FinishInitialization with the outcome. HandleSuccess rebuilds
 * the count, rank and lists from scratch, numbers entries by their position, and pads a non-empty
 * board with blank ranked rows up to nine.
 */
using System;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Poker.Features.CompetitionEvents
{
    [PokerFeature(CompetitionEventsLeaderboardFeature.Name)]
    public class CompetitionEventsLeaderboardFeature : AjaxFeature, IStateEventHandler
    {
        public const string Name = "CompetitionEvents_Helpers_Leaderboard";

        /// <summary>
        /// Minimum number of rows once any real entry exists; HandleSuccess pads with rank-only
        /// placeholder dictionaries up to this count.
        /// </summary>
        public const int MinRequiredUserCount = 9;
        /// <summary>
        /// Zero-based index that splits entries: 0 to 2 go to topLeaders, 3 and above go to
        /// leaders.
        /// </summary>
        public const int FirstCellIndex = 3;

        /// <summary>
        /// Default for a missing error code, so a response without that key reads as -1 and is
        /// rejected as an error.
        /// </summary>
        public const int InvalidLeaderboardRank = -1;
        /// <summary>
        /// Value rankOfMe keeps when no entry is flagged as the current user.
        /// </summary>
        public const int RankForUserNotInLeaderboard = -10;

        /// <summary>
        /// Short keys read from the response and from each entry dictionary; DictionaryRankKey is
        /// written into entries by this class.
        /// </summary>
        public const string ErrorCodeKey = "ec";
        public const string LeadersKey = "lb";
        public const string NameKey = "n";
        public const string PictureURLKey = "u";
        public const string LevelKey = "lvl";
        public const string ProgressToNextLevelKey = "pr";
        public const string TotalRequiredForNextLevelKey = "prm";
        public const string ProgressRatioStringKey = "tnl";
        public const string IsEntryTheCurrentUserKey = "im";
        public const string DictionaryRankKey = "r";

        /// <summary>
        /// Counts only dictionary entries accepted from the last successful response; placeholder
        /// rows are not included.
        /// </summary>
        public int leaderboardDataCount
        {
            get;
            protected set;
        }

        /// <summary>
        /// One-based rank of the entry flagged as the current user; if several are flagged, the
        /// last one in the list wins.
        /// </summary>
        public int rankOfMe
        {
            get;
            protected set;
        }

        public List<CheckableDictionary> topLeaders
        {
            get;
            protected set;
        }

        public List<CheckableDictionary> leaders
        {
            get;
            protected set;
        }

        /// <summary>
        /// Only these two refresh reasons destroy the feature; any other reason keeps it along with
        /// its lists.
        /// </summary>
        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            return reason == FeatureRefreshReason.LayerIncreased ||
                   reason == FeatureRefreshReason.UserSessionChanged;
        }

        public void Execute(State requestingState, string eventKey, object eventData)
        {
        }

        protected override AjaxRequest GetRequest()
        {
            return new CompetitionEventsLeaderboardRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            if (!response.responseData.Contains(LeadersKey))
            {
                Singleton<Log>.instance.Warning("AJAX - Data is missing in feature={0}", Name);
                return false;
            }

            // A present key can still yield null here, and such a response is rejected as well.
            List<object> dataLeaders = response.responseData.GetArray(LeadersKey);
            if (dataLeaders == null)
            {
                Singleton<Log>.instance.Warning("AJAX - Leader Data is missing in feature={0}", Name);
                return false;
            }

            // Only an explicit 0 passes, because a missing code defaults to -1.
            int errorCode = response.responseData.GetInt(ErrorCodeKey, InvalidLeaderboardRank);
            if (errorCode != 0)
            {
                // Records the error code as the value of a leaderboard failure event before the
                // response is rejected.
                ZTrackReport report = new ZTrackReport();
                report.ValueStrict(errorCode);
                report.CounterStrict(ZTrackConst.Counter.events.ToString());
                report.KingdomStrict(ZTrackConst.Kingdom.leaderboard.ToString());
                report.FamilyStrict(ZTrackConst.Family.fail.ToString());
                report.GenusStrict(ZTrackConst.Genus.click.ToString());
                report.Report();
                Singleton<Log>.instance.Warning("AJAX - Backend responded with error code={0} feature={1}", errorCode, Name);
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Singleton<Log>.instance.Warning("AJAX - Failed to retrieve data from server in feature={0}", Name);
            FinishInitialization(false);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // Resets every output first, so a later success replaces earlier results instead of
            // appending to them.
            leaderboardDataCount = 0;
            topLeaders = new List<CheckableDictionary>();
            leaders = new List<CheckableDictionary>();
            rankOfMe = RankForUserNotInLeaderboard;

            // Not null-checked, so this relies on ValidateResponse having accepted the same
            // response.
            List<object> leadersList = response.responseData.GetArray(LeadersKey);

            for (int i = 0; i < leadersList.Count; i++)
            {
                // Non-dictionary items are skipped with a warning but still use up their position,
                // so ranks follow server order; if item 1 is invalid, item 2 gets rank 3 and index
                // 2.
                Dictionary<string, object> leaderboardEntry = leadersList[i] as Dictionary<string, object>;
                if (leaderboardEntry != null)
                {
                    ++leaderboardDataCount;
                    // Writes the one-based rank into the server's own dictionary before wrapping
                    // it.
                    leaderboardEntry[DictionaryRankKey] = i + 1;
                    CheckableDictionary leaderboardEntryFromServerCheckable = new CheckableDictionary(leaderboardEntry);
                    if (leaderboardEntryFromServerCheckable.GetBool(IsEntryTheCurrentUserKey, false))
                    {
                        rankOfMe = i + 1;
                    }
                    AddLeaderboardEntry(leaderboardEntryFromServerCheckable, i);
                }
                else
                {
                    Singleton<Log>.instance.Warning("AJAX - Detected an invalid leaderboard user served from the backend! Rank={0} Feature={1}", i, Name);
                }
            }

            // If no entry was valid, no padding is added and both lists stay empty.
            if (leaderboardDataCount > 0)
            {
                // Padding continues from the valid count rather than the raw list length: with 4
                // valid entries, ranks 5 to 9 are added at indices 4 to 8.
                for (int i = leaderboardDataCount; i < MinRequiredUserCount; ++i)
                {
                    Dictionary<string, object> newDictionary = new Dictionary<string, object>();
                    newDictionary[DictionaryRankKey] = i + 1;
                    AddLeaderboardEntry(new CheckableDictionary(newDictionary), i);
                }
            }

            FinishInitialization(true);
        }

        /// <summary>
        /// Routes by index, not by the rank stored in the dictionary.
        /// </summary>
        private void AddLeaderboardEntry(CheckableDictionary dictionary, int index)
        {
            if (index < FirstCellIndex)
            {
                topLeaders.Add(dictionary);
            }
            else
            {
                leaders.Add(dictionary);
            }
        }
    }
}
