/*
 * Contract for components that are given a SeatManager.
 */
namespace Wellezo.Poker.UI.Screens
{
	public interface ICanSwapAnchors
	{
		void SetSeatManager(SeatManager manager);
	}
}
