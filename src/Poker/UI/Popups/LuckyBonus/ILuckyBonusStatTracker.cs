/*
 * Tracking calls for spins, spin results, mode switches, paytable views, and popup views and
 * closes. Every call except TrackMegaLuckyBonusSwitch takes a flag for whether the mega mode is
 * active, and amounts such as chipsWon and lastGoldAmount are passed as strings.
 */
namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
	public interface ILuckyBonusStatTracker
	{
		void TrackSpin(bool isMegaLuckyBonusActive, string lastGoldAmount, bool failedZTrack);
		void TrackSpinResult(string chipsWon, bool isMegaLuckyBonusActive);
		void TrackMegaLuckyBonusSwitch();
		void TrackPaytableView(bool isMegaLuckyBonusActive);
		void TrackPopupView(bool isMegaLuckyBonusActive);
		void TrackPopupClose(bool isMegaLuckyBonusActive);
	}
}
