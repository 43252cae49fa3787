using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI
{
/// <summary>
/// Manages segments and a slider nub.  Initialize via: ClearSegments(), and and add a sequence of 
/// ascending valued segments via AddSegment().  The indicator is updated via SetIndicatorProgress().
/// All values are used as percentile from [0-1.0]
///
/// </summary>
public class SegmentedProgressBar : Wellezo.Casino.Unity.Behavior
{
    [RequireField][SerializeField] UIWidget bounds;
    [RequireField][SerializeField] string segmentPrefabName;
    [RequireField][SerializeField] UIRect indicator;                            // Moving progress indicator
    [RequireField][SerializeField] DictionaryForwarderUpdater indicatorDictionaryForwarder;


    List<GameObject> segmentInstances = new List<GameObject>();                 // Pool of loaded segment instances

    private void OnDestroy()
    {
        ClearSegments();
    }

    /// <summary>
    /// Call once at initialization before adding segments
    /// </summary>
    public void ClearSegments()
    {
        // Pending prefab requests are cancelled first so segments still loading cannot be added
        // after the list is cleared.
        if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
        {
            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
        }

        // Recycle all loaded instances, and clear list.
        for (int i = 0, iMax = segmentInstances.Count; i < iMax; i++)
        {
            BehaviorSingleton<PrefabPoolManager>.instance.Recycle(segmentInstances[i]);
        }

        segmentInstances.Clear();  
    }

    /// <summary>
    /// Load a segment in the given min/max range.  The Min for first segment is 0, and the max for the last
    /// segment should be 1.0. Min/Max should be float percent values that define a range.  I.e 0.3, 0.7
    /// would have a width that is 40% of 'bounds', and beginning 30% from the left edge of 'bounds'.
    /// 
    /// The bounds contains all segments.  Segments are added in ascending sequence, indicating ascending
    /// orders of progress.  Follow the chain of segments with /ClearSegments/ at init to start with an empty
    /// list, and load left-to-right in ascending order.
    /// 
    /// DictionaryForwarderUpdater
    /// </summary>
    public void AddSegment(float minPercentile, float maxPercentile, CheckableDictionary dictionary)
    {
        // Load the prefab.  THen call OnSegmentLoaded() to configure
        BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this,
                                                                      segmentPrefabName,
                                                                      transform,
                                                                      (GameObject prefab) => 
                                                                      {
                                                                        OnSegmentLoaded(prefab, minPercentile, maxPercentile, dictionary);
                                                                      });
    }
    
    void OnSegmentLoaded(GameObject prefab, float minPercentile, float maxPercentile, CheckableDictionary dictionary)
    {
        // The progress bar segment needs the behavior 'SegmentedProgressBarSegment'
        SegmentedProgressBarSegment segment = prefab.GetComponent<SegmentedProgressBarSegment>();
        if (segment == null)
        {
            Singleton<Casino.Log>.instance.Error("Missing SegmentedProgressBarSegment behavior on prefab");
            // An instance without the segment behavior is destroyed, not recycled, and is never
            // tracked.
            Destroy(prefab);
            return;
        }

        segmentInstances.Add(prefab);
        
        // Configure the anchors
        var anchors = segment.boundingRect;

        // Both horizontal anchors follow the bounds, so the segment keeps its share of the width
        // when the bounds resize.
        anchors.leftAnchor.Target = bounds.transform;
        anchors.rightAnchor.Target = bounds.transform;
        anchors.leftAnchor.relative = minPercentile;
        anchors.rightAnchor.relative = maxPercentile;
        anchors.ResetAndUpdateAnchors();

        // Update the progress meter
        segment.UpdateFromDictionary(dictionary);
        // Segment widgets are drawn at their prefab depths offset by the bounds' depth.
        segment.SetWidgetsDepthOffset(bounds.depth);
    }

    /// <summary>
    /// Move the indicator (nub) to the given the percentile position (range 0 - 1.0), updating
    /// any nub members. 
    /// 
    /// DictionaryForwarderUpdater
    /// </summary>
    public void SetIndicatorProgress(float percentile, CheckableDictionary dictionary)
    {
        // The size is measured before re-anchoring so the indicator keeps its current size.
        float indicatorWidth = indicator.localCorners[3].x - indicator.localCorners[0].x;
        // Corners run bottom-left, top-left, top-right, bottom-right, so this is bottom minus top
        // and is negative.
        float indicatorHieght = indicator.localCorners[3].y - indicator.localCorners[1].y;

        indicator.topAnchor.Target = bounds.transform;
        indicator.bottomAnchor.Target = bounds.transform;
        indicator.leftAnchor.Target = bounds.transform;
        indicator.rightAnchor.Target = bounds.transform;

        indicator.leftAnchor.relative = percentile;
        // Centers the indicator on the percentile. Width 40 gives -20 and +20; the int cast
        // truncates, so width 41 also gives ±20.
        indicator.leftAnchor.absolute = -(int)(indicatorWidth/2.0f);
        indicator.rightAnchor.relative = percentile;
        indicator.rightAnchor.absolute = (int)(indicatorWidth/2.0f);

        indicator.topAnchor.relative = 0.5f;
        indicator.bottomAnchor.relative = 0.5f;
        // With the negative height, height 30 gives top +15 and bottom -15 around the vertical
        // middle of the bounds.
        indicator.topAnchor.absolute = -(int)(indicatorHieght/2.0f);
        indicator.bottomAnchor.absolute = (int)(indicatorHieght/2.0f);

        indicatorDictionaryForwarder.UpdateFromDictionary(dictionary);

    }
}
}
