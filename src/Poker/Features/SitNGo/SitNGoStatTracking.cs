/*
 * Records Sit N Go tournament screen events as counters through the shared ZTrackPhpWrapper
 * singleton. Each call sends "table", a message name, "sit_n_go", the player's finishing place as
 * text and an action such as "view", "close" or "play_again". Most methods read the place from the
 * cached poker table feature, which yields -1 with a logged warning when there is no table.
 */
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;


namespace Wellezo.Poker.Features.SitNGo
{

    // This class is used to track data of Sit N Go
    public class SitNGoStatTracking : Singleton<SitNGoStatTracking>
    {
        public void TrackKnockedOutBannerView()
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, "knocked_out_message", "sit_n_go", GetPlaceInTournament().ToString(), null, "view");
        }

        public void TrackKnockedOutBannerPlayNow()
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, "knocked_out_message", "sit_n_go", GetPlaceInTournament().ToString(), null, "play_again");
        }

        public void TrackTournamentOverPopupView()
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, "tournament_end_message", "sit_n_go", GetPlaceInTournament().ToString(), null, "view");
        }

        public void TrackTournamentOverPopupDismiss()
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, "tournament_end_message", "sit_n_go", GetPlaceInTournament().ToString(), null, "close");
        }

        public void TrackTournamentOverPopupPlayNow()
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, "tournament_end_message", "sit_n_go", GetPlaceInTournament().ToString(), null, "play_again");
        }

        /// <summary>
        /// Unlike the other methods, the message name comes from the caller's kingdom and the place
        /// is passed in rather than read from the table, so this one never depends on the table
        /// feature.
        /// </summary>
        public void TrackResitSuccess(string kingdom, int placeInTournament)
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, kingdom, "sit_n_go", placeInTournament.ToString(), null, "re_sat");
        }

        /// <summary>
        /// Logged under "tournament_end_message" with action "edit", alongside the popup's view,
        /// close and play-again counters.
        /// </summary>
        public void TrackTableSelector()
        {
            Singleton<ZTrackPhpWrapper>.instance
                .AppendCounter("table", null, "tournament_end_message", "sit_n_go", GetPlaceInTournament().ToString(), null, "edit");
        }

        private int GetPlaceInTournament()
        {
            Wellezo.Poker.Table.PokerTableFeature pokerTableFeature =
                CasinoApp.instance.features.GetCached<Wellezo.Poker.Table.PokerTableFeature>();

            // Both checks are needed, because the feature can be cached while its table is null.
            if (pokerTableFeature == null || pokerTableFeature.table == null)
            {
                Singleton<Log>.instance.Warning("Table feature is invalid when reporting sitngo place ztrack");
                // Callers still send the counter, with "-1" as the place value.
                return -1;
            }

            return pokerTableFeature.table.placeInTournament;
        }
    }
}
