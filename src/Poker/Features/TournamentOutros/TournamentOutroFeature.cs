/*
 * Fetches tournament outro treatments from the server once a table state arrives, and lets callers
 * look up the treatment for a finishing place. It also reports tournament-end stats. Init
 * subscribes to TableState.TableStateReceived. The handler unsubscribes itself, builds a
 * GetTournamentOutroTreatmentsRequest from the current PokerTableModel and sends it. The response
 * is then checked, parsed into TournamentOutroTreatmentModel objects keyed by eligible rank, and
 * initialization is finished. TournamentOutroStatReporter builds ZTrack reports for Sit-N-Go,
 * Shootout and general tournament ends, filling them from the table model and user wallet. For
 * competition events it also uses this feature's treatment for the player's place.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Features.SitNGo;
using Wellezo.Poker.Features.TournamentOutros.DataModels;
using Wellezo.Poker.FeatureFramework;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using static Wellezo.Poker.Smartfox.ServerInformation;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;

namespace Wellezo.Poker.Features.TournamentOutros
{
    [PokerFeatureAttribute("feature.UnifiedClient.TournamentOutroFeature")]
    public class TournamentOutroFeature : InstantFeature
    {
        public const string OutroTreatmentsKey = "td";
        public const string Name = "feature.UnifiedClient.TournamentOutroFeature";
        public const string EventIdKey = "eventId";
        public const string ShootoutRoundKey = "round";

        public const string Channel = "TournamentOutros";

        /// <summary>
        /// Holds the request only while it is in flight, so Dispose can cancel it. ValidateResponse
        /// clears it when a response comes back.
        /// </summary>
        private GetTournamentOutroTreatmentsRequest request;

        /// <summary>
        /// Sorted by eligible rank in ascending order, which GetTreatmentForRank depends on. A
        /// value may be null.
        /// </summary>
        private SortedDictionary<uint, TournamentOutroTreatmentModel> tournamentOutroTreatments =
            new SortedDictionary<uint, TournamentOutroTreatmentModel>();

        public int numberOfTreatments
        {
             get { return tournamentOutroTreatments.Count; }
        }

        protected override void Init()
        {
            base.Init();
            SubscribeToEvents();
        }

        protected void SubscribeToEvents()
        {
            // Removing first ensures the handler is attached at most once, even if this is called
            // repeatedly. Removing a handler that is not attached does nothing.
            UnsubscribeFromEvents();

            TableState.TableStateReceived += GetTournamentOutroTreatment;
        }
        
        protected override void Dispose(bool disposing)
        {
            // Cancels a request still in flight so its callbacks do not run on a disposed feature.
            if (request != null)
            {
                request.Cancel();
                request = null;
            }

            UnsubscribeFromEvents();

            base.Dispose(disposing);
        }

        protected void UnsubscribeFromEvents()
        {
            TableState.TableStateReceived -= GetTournamentOutroTreatment;
        }

        protected void GetTournamentOutroTreatment(PokerTableData tableData)
        {
            // The handler detaches itself first, so only the first table state after subscribing
            // triggers a request.
            UnsubscribeFromEvents();
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            
            // With no table there is nothing to describe the tournament, so no request is sent.
            if (tableFeature == null || tableFeature.table == null)
            {
                Singleton<Log>.instance.Channel(Channel, "msg=\"Invalid table feature. Outros will fallback to default outros.\"");
                return; // It is okay to fail silently if the request is not available
            }

            PokerTableModel tableModel = tableFeature.table;

            // Game speed is derived from the table's per-turn time limit through
            // TableSelectorConfig, not read directly.
            request = new GetTournamentOutroTreatmentsRequest(tableModel.minimumBuyIn,
                TableSelectorConfig.GetGameSpeedForTurnTimeout(tableModel.timeLimitPerTurnInSeconds),
                tableModel.numberOfSeats,
                tableModel.serverType,
                tableModel.subGameMode,
                CreateMetaData(tableModel));
            // ValidateResponse runs first and gates the response. HandleSuccess then parses it,
            // and HandleFailure finishes initialization unsuccessfully.
            request.Send(ValidateResponse, HandleSuccess, HandleFailure);
        }

        /// <summary>
        /// Other tournament types get an empty dictionary. A competition event adds its event id,
        /// and a shootout adds its round.
        /// </summary>
        private Dictionary<string, string> CreateMetaData(PokerTableModel pokerTableModel)
        {
            Dictionary<string, string> metaData = new Dictionary<string, string>();
            if (pokerTableModel.subGameMode == SubGameMode.CompetitionEvents)
            {
                metaData[EventIdKey] = pokerTableModel.subGameConfig.gameId;
            }

            if (pokerTableModel.serverType == ServerType.Shootout)
            {
                // The round is sent one-based: a config shootoutRound of 0 becomes "1", and 2
                // becomes "3".
                metaData[ShootoutRoundKey] = (pokerTableModel.config.shootoutRound + 1).ToString();
            }

            return metaData;
        }
        
        protected bool ValidateResponse(AjaxResponse response)
        {
            // The request is finished either way, so Dispose must no longer cancel it.
            request = null;
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Singleton<Log>.instance.Error("class=\"{0}\" msg=\"Payload sent from server was null.\"", GetType().FullName);
                return false;
            }

            CheckableDictionary payload = response.responseData;
            // The response is rejected unless the treatment list sits under the top-level key
            // "td".
            if (!payload.Contains(TournamentOutroFeature.OutroTreatmentsKey))
            {
                Singleton<Log>.instance.Error("class=\"{0}\" msg=\"Failed to find top level key in payload.\" key={1}, payload={2}", GetType().FullName, TournamentOutroFeature.OutroTreatmentsKey, response.responseData.ToString());
                return false;
            }

            return true;
        }

        protected void HandleSuccess(AjaxResponse response)
        {
            CheckableList treatments = response.responseData.GetArrayCheckable<CheckableList>(TournamentOutroFeature.OutroTreatmentsKey);
            // Each list element is expected to be a dictionary. Entries without an eligible rank
            // are logged and skipped, and the rest are stored through
            // InitializeTournamentOutroTreatmentModel.
            for (int i = 0; i < treatments.Count; i++)
            {
                CheckableDictionary outroTreatment = treatments.GetDictionaryCheckable<CheckableDictionary>(i);

                if (outroTreatment.Contains(TournamentOutroTreatmentModel.EligibleRankKey))
                    InitializeTournamentOutroTreatmentModel(outroTreatment);
                else
                    Singleton<Log>.instance.Warning("class=\"{0}\" msg=\"Treatment data did not contain eligible rank.\" treatment={1}", GetType().FullName, outroTreatment);
            }

            // Runs after every entry has been processed, including when the list is empty or every
            // entry was skipped.
            FinishInitialization(true);
        }

        protected void HandleFailure(AjaxResponse response)
        {
            FinishInitialization(false);
        }

        private void InitializeTournamentOutroTreatmentModel(CheckableDictionary treatment)
        {
            TournamentOutroTreatmentModel model = new TournamentOutroTreatmentModel(treatment);
            // A later treatment with the same eligible rank replaces an earlier one.
            if (model.isValidModel)
                tournamentOutroTreatments[model.eligibleRankForConfig] = model;
            else
                tournamentOutroTreatments[model.eligibleRankForConfig] = null;
        }

        /// <summary>
        /// Walks ranks in ascending order and returns the first treatment whose eligible rank is at
        /// or above the given place. With treatments for ranks 1, 3 and 10, place 2 gets the rank-3
        /// treatment, place 10 gets the rank-10 one, and place 11 finds none, so it logs and
        /// returns null. A stored null can also be returned.
        /// </summary>
        public TournamentOutroTreatmentModel GetTreatmentForRank(uint rank)
        {
            foreach (KeyValuePair<uint, TournamentOutroTreatmentModel> entry in tournamentOutroTreatments)
            {
                if (entry.Key >= rank)
                    return entry.Value;
            }
            Singleton<Log>.instance.Channel(Channel, "class=\"{0}\" msg=\"No outro treatment found.\" rank=\"{1}\"", GetType().FullName, System.Convert.ToString(rank));
            return null;
        }
    }

    /// <summary>
    /// Builds and sends ZTrack tournament-end-message reports. Each method fills what it can inside
    /// a try. Any exception marks the report as explicitly failed, but the report is still sent.
    /// </summary>
    public static class TournamentOutroStatReporter
    {
        /// <summary>
        /// Default for ReportSitNGo. It means the place is taken from the table model instead of
        /// the argument.
        /// </summary>
        public const int InvalidTournamentPlace = -1;

        public static void ReportSitNGo(ZTrackConst.Genus genus, int placeInTournament = InvalidTournamentPlace)
        {
            ZTrackReport report = new ZTrackReport()
                .Counter(ZTrackConst.Counter.table)
                .Kingdom(ZTrackConst.Kingdom.tournament_end_message)
                .Phylum(ZTrackConst.Phylum.sit_n_go)
                .Class(placeInTournament)
                .Genus(genus);

            try
            {
                PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                PokerTableModel tableModel = tableFeature.table;

                SetUserWallet(report);

                // Only when the caller gave no place is it read from the table model, replacing
                // the -1 set above.
                if (placeInTournament == InvalidTournamentPlace)
                    report.Class(tableModel.placeInTournament);

                // Sit-N-Go reports add no round suffix to the competition event family.
                SetSubGameModeStat(tableModel, string.Empty, report);
            }
            catch (System.Exception e)
            {
                LogFailedStat(e, report);
            }

            report.Report();
        }

        public static void ReportShootout(ZTrackConst.Genus genus, int tournmanentPlace, string round)
        {
            ZTrackReport report = new ZTrackReport()
                .Counter(ZTrackConst.Counter.table)
                .Kingdom(ZTrackConst.Kingdom.tournament_end_message)
                .Phylum(ZTrackConst.Phylum.shootout)
                .Class(tournmanentPlace)
                .Family(round)
                .Genus(genus);

            try
            {
                PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                PokerTableModel tableModel = tableFeature.table;

                SetUserWallet(report);
                // For competition events, the family becomes the sub game id followed by "_" and
                // the round. For example, id "57" in round "2" gives "57_2".
                SetSubGameModeStat(tableModel, GetFamilyPostfixForShootout(round), report);
            }
            catch (System.Exception e)
            {
                LogFailedStat(e, report);
            }

            report.Report();
        }

        public static void Report(ZTrackConst.Genus genus)
        {
            ZTrackReport report = new ZTrackReport()
                .Counter(ZTrackConst.Counter.table)
                .Kingdom(ZTrackConst.Kingdom.tournament_end_message)
                .Genus(genus);

            try
            {
                PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                PokerTableModel tableModel = tableFeature.table;

                report.Class(tableModel.placeInTournament);

                SetUserWallet(report);

                // Set Phylum in addition based on tournament type
                object phylum = null;
                string familyPostfix = string.Empty;
                switch (tableModel.serverType)
                {
                    case ServerType.Shootout:
                        phylum = ZTrackConst.Phylum.shootout;
                        // The shootout round is read from tableModel.shootoutRound here, unlike
                        // CreateMetaData, which reads config.shootoutRound and adds one.
                        report.FamilyStrict(tableModel.shootoutRound);
                        familyPostfix = GetFamilyPostfixForShootout(tableModel.shootoutRound.ToString());
                        break;
                    case ServerType.SitNGo:
                        phylum = ZTrackConst.Phylum.sit_n_go;
                        break;
                }

                SetSubGameModeStat(tableModel, familyPostfix, report);

                report.PhylumStrict(phylum);
            }
            catch (System.Exception e)
            {
                LogFailedStat(e, report);
            }

            report.Report();
        }

        private static string GetFamilyPostfixForShootout(string round)
        {
            // For example, round "3" gives "_3".
            return "_" + round;
        }

        private static void SetUserWallet(ZTrackReport report)
        {
            // If the user data is not PokerUserData, the cast yields null and the next line
            // throws. Every caller catches that and logs it through LogFailedStat.
            PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
            report.Milestone(userData.totalChips);
        }

        private static void SetSubGameModeStat(PokerTableModel tableModel, string familyPostfix, ZTrackReport report)
        {
            if (tableModel == null)
            {
                return;
            }

            // Only competition event tables change the report. The counter becomes events and the
            // family becomes the sub game id plus the postfix.
            if (tableModel.subGameMode == SubGameMode.CompetitionEvents)
            {
                report.Counter(ZTrackConst.Counter.events);
                report.Family(tableModel.subGameId + familyPostfix);

                CompetitionEventsFeature competitionEventsFeature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();

                int subGameId;
                // A sub game id that is not an integer cannot be used to find progress data, so
                // the report is flagged as failed and left without a value.
                if (int.TryParse(tableModel.subGameId, out subGameId) == false)
                {
                    report.ExplicitFail(true);
                    return;
                }
                
                CompetitionEventsProgressDataSource dataSource = competitionEventsFeature.GetProgressDataSource(subGameId);
                // The player's current progress score is the default value. A valid next raw score
                // from the outro treatment below replaces it.
                report.Value(dataSource.progressRawScore);

                PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
                if (tableFeature == null || tableFeature.table == null)
                {
                    return;
                }

                TournamentOutroFeature tournamentOutroFeature = PokerApp.instance.features.GetCached<TournamentOutroFeature>(TournamentOutroFeature.Name);
                if (tournamentOutroFeature == null)
                {
                    return;
                }

                // Looks up the treatment for the player's finishing place. Invalid treatments have
                // a null serverData, and a missing "rs" gives -1, so either case keeps the
                // progress score.
                TournamentOutroTreatmentModel treatment = tournamentOutroFeature.GetTreatmentForRank((uint)tableFeature.table.placeInTournament);
                if (treatment != null && treatment.serverData != null && treatment.nextRawScore >= 0)
                {
                    report.Value(treatment.nextRawScore);
                }
            }
        }

        private static void LogFailedStat(System.Exception exception, ZTrackReport report)
        {
            Singleton<Log>.instance.Error("Failed to finish initializing outro stat. Exception={0}, stat={1}", exception, report);
            // Marking the report as failed lets the caller still send it, flagged, instead of
            // dropping it.
            report.ExplicitFail(true);
        }
    }
}
