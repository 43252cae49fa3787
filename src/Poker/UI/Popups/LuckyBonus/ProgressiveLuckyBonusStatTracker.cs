/*
 * Sends ZTrack analytics reports for the lucky bonus popup. Each public method chooses the paid or
 * free class from the mega flag, picks a genus and optional family, and passes them to
 * SendZTrackReport, which builds and sends one report. The two spin methods also read the current
 * streak level from the cached feature and send it as the milestone. If the feature is missing,
 * that level is -1 and the report is marked as failed.
 */
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Features.ProgressiveLuckyBonus;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{

    public class ProgressiveLuckyBonusStatTracker : Behavior, ILuckyBonusStatTracker
    {
        #region Constants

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
        /// <summary>
        /// Sentinel streak level returned when the feature is missing; RequiredFeatureFailed
        /// compares against it.
        /// </summary>
        private const int FailedZTrackStreakLevel = -1;

        #endregion

        #region ILuckyBonusStatTracker implementation

        public void TrackSpin(bool isMegaLuckyBonusActive, string lastGoldAmount, bool failedZTrack)
        {
            string className = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            // Free spins always report a value of "0"; only paid (mega) spins carry the caller's
            // gold amount.
            string lastGoldAmountVal = isMegaLuckyBonusActive ? lastGoldAmount : "0";
            int currentStreakLevel = GetCurrentStreakLevel();
            // A failure flag set by the caller is kept; a missing feature can only add a failure,
            // never clear one.
            failedZTrack = failedZTrack || RequiredFeatureFailed(currentStreakLevel);

            SendZTrackReport(className, ZtrackGenusSpin, lastGoldAmountVal, currentStreakLevel.ToString(), failedZTrack: failedZTrack);
        }

        public void TrackSpinResult(string chipsWon, bool isMegaLuckyBonusActive)
        {
            string className = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            int currentStreakLevel = GetCurrentStreakLevel();
            bool failedZTrack = RequiredFeatureFailed(currentStreakLevel);

            // Same class and genus as TrackSpin, but with family "won" and the chips won as the
            // value.
            SendZTrackReport(className, ZtrackGenusSpin, ZtrackFamilyWon, currentStreakLevel.ToString(), chipsWon, failedZTrack);
        }

        public void TrackMegaLuckyBonusSwitch()
        {
            // Always reported under the paid class, with a "view" genus and "won" family.
            SendZTrackReport(ZtrackClassLuckyBonusPaid, ZtrackGenusView, ZtrackFamilyWon);
        }

        public void TrackPaytableView(bool isMegaLuckyBonusActive)
        {
            string className = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(className, ZtrackGenusView, ZtrackFamilyPayTable);
        }

        public void TrackPopupView(bool isMegaLuckyBonusActive)
        {
            string className = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(className, ZtrackGenusView);
        }

        public void TrackPopupClose(bool isMegaLuckyBonusActive)
        {
            string className = isMegaLuckyBonusActive ? ZtrackClassLuckyBonusPaid : ZtrackClassLuckyBonusFree;
            SendZTrackReport(className, ZtrackGenusClose);
        }

        #endregion

        #region Helpers

        private bool RequiredFeatureFailed(int currentStreakLevel)
        {
            return currentStreakLevel == FailedZTrackStreakLevel;
        }

        #endregion

        #region Private Methods

        private int GetCurrentStreakLevel()
        {
            ProgressiveLuckyBonusFeature plbFeature = CasinoApp.instance.features.GetCached<ProgressiveLuckyBonusFeature>();

            if (plbFeature == null)
            {
                Log.instance.Error("ProgressiveLuckyBonusStatTracker.GetCurrentStreakLevel - Progressive Lucky Bonus Feature is null.");
                return FailedZTrackStreakLevel;
            }

            // This is the level as the feature holds it, counting from 1, not the zero-based cell
            // index the popup uses.
            return plbFeature.currentStreakLevel;
        }
 
        private void SendZTrackReport(string className, string genus, string family = null, string milestone = null, string val = null, bool failedZTrack = false)
        {
            // Arguments left null are passed unchanged to Value, Family and Milestone.
            new ZTrackReport()
                .CounterStrict(ZtrackCounterFlow)
                .Value(val)
                .KingdomStrict(ZtrackKingdomPopupDialog)
                .PhylumStrict(ZtrackPhylum)
                .ClassStrict(className)
                .Family(family)
                .GenusStrict(genus)
                .Milestone(milestone)
                .ExplicitFail(failedZTrack)
                .Report();
        }
        #endregion
    }
}
