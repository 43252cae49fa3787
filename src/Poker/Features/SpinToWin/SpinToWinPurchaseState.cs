/*
 * Purchase states: None is 0, and the rest count up to SpinPurchaseCompleted at 5.
 */
namespace Wellezo.Poker.Features.SpinToWin
{
	public enum SpinToWinPurchaseState 
	{
		None = 0,
		
		EligiblePurchaseInProgress,
		SpinPurchaseOffered,
		SpinPurchaseInProgress,
		SpinPurchaseValidationFailed,
		SpinPurchaseCompleted		
	}
}
