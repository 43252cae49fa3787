/*
 * Reel control contract: spin, stop or anticipation-stop after a float delay, check anticipation,
 * and report whether the reels are spinning.
 */
namespace Wellezo.Poker.Slots.Common.Model
{
	public interface ISpinHandler
	{
		void SpinReels(float inDelay);
		void StopReels(float inDelay);
		void AnticipationStopReels(float inDelay);
		bool CheckAnticipation();
		bool isSpinning { get; }
	}
}
