/*
 * Contract for components that are told their seat number as an integer.
 */
namespace Wellezo.Poker.UI.Screens
{
	public interface ISeatDependent
	{
		void SetSeatNumber(int seatNumber);
	}
}
