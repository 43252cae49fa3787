/*
 * Records analytics counters for shootout tournament screens: the knocked-out banner, the
 * tournament-end popup and re-seating. The five parameterless Track methods share one pattern:
 * fixed strings name the screen and action, GeneratePlaceAndRoundInformation refreshes the round
 * and tournamentPlace fields, and the event goes to ZTrackPhpWrapper.instance.AppendCounter on
 * success or to ZTrackPhpWrapper.FailedToMakeZTrackCall if that refresh fails. The two fields are
 * shared state that each successful refresh overwrites. TrackResitSuccess skips the refresh and
 * uses the values its caller passes in.
 */
#define CASINO_LOG
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Features.Shootout
{
    public class ShootoutStatTracking : Singleton<ShootoutStatTracking>
    {
        /// <summary>
        /// Round copied from the shootout config's user data; only a successful
        /// GeneratePlaceAndRoundInformation writes it, so after a failed refresh it keeps its older
        /// value, or null before any success.
        /// </summary>
        public string round;
        /// <summary>
        /// Place copied from the cached table; stays at its default of 0 until the first successful
        /// refresh.
        /// </summary>
        public int tournamentPlace;
        
        #region Tracking Methods
 
        /// <summary>
        /// Counts a view of the knocked-out banner with the current place and round.
        /// </summary>
        public void TrackKnockedOutBannerView()
        {
            bool fail = false;
            string c = "table";
            string m = null;
            string rs = "knocked_out_message";
            string cgp = "shootout";
            string cp = null;
            string p = null;
            string type = "view";
            // On failure cp and p stay null, so the failure report carries only the fixed strings
            // and not a stale place or round from the fields.
            if (!GeneratePlaceAndRoundInformation())
            {
                fail = true;
            }
            else
            {
                // Sent as text, so a place of 3 is sent as "3".
                cp = tournamentPlace.ToString();
                p = round;
            }
            
            if (fail)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(c, m, rs, cgp, cp, p, type);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(c, m, rs, cgp, cp, p, type);
            }
        }

        /// <summary>
        /// Same as the banner view except the action is "play_again".
        /// </summary>
        public void TrackKnockedOutBannerPlayNow()
        {
            bool fail = false;
            string c = "table";
            string m = null;
            string rs = "knocked_out_message";
            string cgp = "shootout";
            string cp = null;
            string p = null;
            string type = "play_again";
            if (!GeneratePlaceAndRoundInformation())
            {
                fail = true;
            }
            else
            {
                cp = tournamentPlace.ToString();
                p = round;
            }
            
            if (fail)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(c, m, rs, cgp, cp, p, type);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(c, m, rs, cgp, cp, p, type);
            }
        }

        /// <summary>
        /// Counts a view of the tournament-end popup; only rs differs from the knocked-out banner
        /// events.
        /// </summary>
        public void TrackTournamentOverPopupView()
        {
            bool fail = false;
            string c = "table";
            string m = null;
            string rs = "tournament_end_message";
            string cgp = "shootout";
            string cp = null;
            string p = null;
            string type = "view";
            if (!GeneratePlaceAndRoundInformation())
            {
                fail = true;
            }
            else
            {
                cp = tournamentPlace.ToString();
                p = round;
            }
            
            if (fail)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(c, m, rs, cgp, cp, p, type);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(c, m, rs, cgp, cp, p, type);
            }
        }

        /// <summary>
        /// Tournament-end popup with action "close".
        /// </summary>
        public void TrackTournamentOverPopupDismiss()
        {
            bool fail = false;
            string c = "table";
            string m = null;
            string rs = "tournament_end_message";
            string cgp = "shootout";
            string cp = null;
            string p = null;
            string type = "close";
            if (!GeneratePlaceAndRoundInformation())
            {
                fail = true;
            }
            else
            {
                cp = tournamentPlace.ToString();
                p = round;
            }
            
            if (fail)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(c, m, rs, cgp, cp, p, type);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(c, m, rs, cgp, cp, p, type);
            }
        }

        /// <summary>
        /// Tournament-end popup with action "play_again".
        /// </summary>
        public void TrackTournamentOverPopupPlayNow()
        {
            bool fail = false;
            string c = "table";
            string m = null;
            string rs = "tournament_end_message";
            string cgp = "shootout";
            string cp = null;
            string p = null;
            string type = "play_again";
            if (!GeneratePlaceAndRoundInformation())
            {
                fail = true;
            }
            else
            {
                cp = tournamentPlace.ToString();
                p = round;
            }
            
            if (fail)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(c, m, rs, cgp, cp, p, type);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(c, m, rs, cgp, cp, p, type);
            }
        }
      
        /// <summary>
        /// Track the user resitting themselves into the tournament that the user previously played
        /// </summary>
        public void TrackResitSuccess(string kingdom, string tournamentRound, int placeInTournament)
        {
            // kingdom fills the slot the other methods fill with a fixed screen name, and place
            // and round come from the arguments, so the round and tournamentPlace fields are not
            // changed.
            ZTrackPhpWrapper.instance.AppendCounter("table",
                null,
                kingdom,
                "shootout",
                placeInTournament.ToString(),
                tournamentRound,
                "re_sat");
        }
        #endregion
        
        /// <summary>
        /// Checks the cached ShootoutFeature and its config first, then the cached
        /// PokerTableFeature and its table. If any of these is missing, it logs a warning and
        /// returns false without touching the fields.
        /// </summary>
        private bool GeneratePlaceAndRoundInformation()
        {
            ShootoutFeature shootoutFeature = CasinoApp.instance.features.GetCached<ShootoutFeature>();

            //If the user doesnt even have shootout fatures cached, definitely fail here.
            if (shootoutFeature == null || shootoutFeature.shootoutConfig == null)
            {
                Log.instance.Warning("Trying to GeneratePlaceAndRoundInformation() when shootoutFeature is not configured correctly");
                return false;
            }

            Poker.Table.PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<Poker.Table.PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null)
            {
                Log.instance.Warning("Trying to GeneratePlaceAndRoundInformation() when tableFeature is not configured correctly");
                return false;
            }
            
            // Both fields are written together, only after both checks pass, so this method never
            // updates one field and leaves the other stale.
            round = shootoutFeature.shootoutConfig.userData.ztrackCurrentRound;
            tournamentPlace = tableFeature.table.placeInTournament;
            return true;          
        }
    }
}
