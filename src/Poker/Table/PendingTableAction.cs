/*
 * Preselected table actions with explicit codes from NoSelection at 0 to AllIn at 5.
 */
namespace Wellezo.Poker.Table
{
	public enum PendingTableAction
	{
		NoSelection = 0,
		Fold        = 1,
		CheckFold   = 2,
		CheckOrCall = 3,
		CallAny     = 4,
		AllIn       = 5
	}
}
