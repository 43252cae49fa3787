/*
 * Checkbox states: Unknown is the default 0, Checked is 1 and Unchecked is 2.
 */
namespace Wellezo.Poker.UI
{
	public enum MaxBuyInCheckboxState
	{
		Unknown = 0,
		Checked = 1,
		Unchecked = 2
	}
}
