using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI
{
/// <summary>
/// A Segment in SegmentedProgressBar.  The segment contains a set of widgets that collectively
/// are considered one segment; via a dictionary data forwarder.  Individual objects within 
/// the segment may have separate dictionary forwarding behaviors as well.  All widgets 
/// in the set will be re-leveled (depth) based on it's button in SegmentedProgressBar
/// </summary>
public class SegmentedProgressBarSegment : Wellezo.Casino.Unity.Behavior, IDictionaryDataBindingUpdater
{
    [RequireField] public UIRect boundingRect;
    public UIWidget[] widgets;
    [SerializeField] private DictionaryForwarderUpdater dictionaryForwarder;

    private int[] initialWidgetDepths;
    private int activeDepthOffset;

	void Awake ()
	{
	   	// Cloned for each segment, on Awake() we are guaranteed to be a clone, and retain the initial depth from the prefab
	   	initialWidgetDepths = new int[widgets.Length];
	   	for (int i = 0, iMax = widgets.Length; i < iMax; i++)
	   	{
			initialWidgetDepths[i] = widgets[i].depth;
	   	}
	}

	/// <summary>
	/// Called by SegmentedProgressBar to update display from a dictionary source
	/// </summary>
	public void UpdateFromDictionary(CheckableDictionary dictionary)
	{
	   if (dictionaryForwarder != null)
	   {
		    dictionaryForwarder.UpdateFromDictionary(dictionary);
	   }
	}

    /// <summary>
    /// Set the depth of all widgets on the segment. It will be the initial depth plus the given depth.
    /// Should be called before the instance becomes active, and in an ordered stack.
     /// </summary>
    public void SetWidgetsDepthOffset(int offset)
    {
       // Each call starts from the captured depths, so offsets never accumulate: initial 2 with
       // offset 10 gives 12, and calling again with 10 still gives 12.
       for (int i = 0, iMax = widgets.Length; i < iMax; i++)
       {
           widgets[i].depth = initialWidgetDepths[i] + offset;
       }
    }
}
}
