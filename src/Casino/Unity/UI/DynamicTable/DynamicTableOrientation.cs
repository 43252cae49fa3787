/*
 * The two table orientations, Vertical at 0 and Horizontal at 1.
 */
namespace Wellezo.Casino.Unity.UI.DynamicTable
{	
	public enum DynamicTableOrientation
	{
		Vertical,
		Horizontal
	}
}
