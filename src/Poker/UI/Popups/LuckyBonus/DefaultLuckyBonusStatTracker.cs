/*
 * Turns lucky bonus popup events into tracking reports. Each public method picks the paid class
 * when the mega lucky bonus is active and the free class otherwise, except
 * TrackMegaLuckyBonusSwitch, which always uses paid. SendZTrackReport then builds one report whose
 * counter, kingdom and phylum are fixed. Only the class, genus, family, value and fail flag vary
 * between methods.
 */
#region Using Directives

using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack;

#endregion

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class DefaultLuckyBonusStatTracker : Behavior, ILuckyBonusStatTracker
    {
        #region Analytics Constants

        private const string ZtrackCounterFlow = "flow";
        private const string ZtrackKingdomPopupDialog = "popup_dialog";

        private const string ZtrackPhylum = "app_entry";

        private const string ZtrackClassLuckyBonusFree = "lucky_bonus_free";
        private const string ZtrackClassLuckyBonusPaid = "lucky_bonus_paid";

        private const string ZtrackFamilyWon = "won";
        private const string ZtrackFamilyPayTable = "paytable";

        private const string ZtrackGenusView = "view";
        private const string ZtrackGenusClose = "close";
        private const string ZtrackGenusSpin = "spin";

        #endregion

        #region ILuckyBonusStatTracker Implementation

        /// <summary>
        /// The wager goes into the family field: paid spins send lastGoldAmount, free spins send
        /// "0". Example: an active mega bonus with "500" reports class lucky_bonus_paid, genus
        /// spin, family "500". The flag marks the report as an explicit failure.
        /// </summary>
        public void TrackSpin(bool isMegaLuckyBonusActive, string lastGoldAmount, bool failedZTrack)
        {
            string genusClassName = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            string wager = isMegaLuckyBonusActive ? lastGoldAmount : "0";

            SendZTrackReport(genusClassName, ZtrackGenusSpin, wager, null, failedZTrack);
        }

        /// <summary>
        /// Shares the spin genus with TrackSpin but uses family "won", and carries the winnings as
        /// the value.
        /// </summary>
        public void TrackSpinResult(string chipsWon, bool isMegaLuckyBonusActive)
        {
            string genusClassName = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(genusClassName, ZtrackGenusSpin, ZtrackFamilyWon, chipsWon);
        }

        /// <summary>
        /// Always uses the paid class, with genus view and family won.
        /// </summary>
        public void TrackMegaLuckyBonusSwitch()
        {
            SendZTrackReport(ZtrackClassLuckyBonusPaid, ZtrackGenusView, ZtrackFamilyWon);
        }

        /// <summary>
        /// Distinguished from a plain popup view only by the paytable family.
        /// </summary>
        public void TrackPaytableView(bool isMegaLuckyBonusActive)
        {
            string genusClassName = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(genusClassName, ZtrackGenusView, ZtrackFamilyPayTable);
        }

        public void TrackPopupView(bool isMegaLuckyBonusActive)
        {
            string genusClassName = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(genusClassName, ZtrackGenusView, null);
        }

        public void TrackPopupClose(bool isMegaLuckyBonusActive)
        {
            string genusClassName = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(genusClassName, ZtrackGenusClose, null);
        }

        /// <summary>
        /// Counter, kingdom and phylum are the same constants for every call. The fail flag
        /// defaults to false, so only TrackSpin can mark a failure.
        /// </summary>
        private void SendZTrackReport(string className, string genus, string family, string val = null, bool failedZTrack = false)
        {
            ZTrackReport ztrackReport = new ZTrackReport();
            ztrackReport
                .CounterStrict(ZtrackCounterFlow)
                .Value(val) // This is set to null except when tracking a spin
                .KingdomStrict(ZtrackKingdomPopupDialog)
                .PhylumStrict(ZtrackPhylum)
                .ClassStrict(className)
                .Family(family) // This can be null base on the genus
                .GenusStrict(genus)
                .ExplicitFail(failedZTrack)
                .Report();
        }

        #endregion
    }
}
