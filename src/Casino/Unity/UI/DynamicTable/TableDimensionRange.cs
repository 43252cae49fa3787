/*
 * Adjusts the row or column count of a DynamicPropertyDataSource to fit the size of a boundary
 * rect. OnEnable sorts ranges by descending min. Update compares the rect's corner-to-corner size
 * with the size last applied. ResizeTableDimensions then takes the cell count of the first range
 * whose min lies below the dimension across the scroll direction. A horizontal table sets rows
 * from the height, a vertical one sets columns from the width, and the source is then told to
 * refresh.
 */
using UnityEngine;
using System.Collections;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class TableDimensionRange : Behavior
    {
        [System.Serializable]
        public struct RangeEntry
        {
            public int min;
            public float cellCount;
        }

        public DynamicPropertyDataSource source;
        public DynamicTableOrientation tableScrollOrientation;
        public UIRect boundaryRect;
        public RangeEntry[] ranges;

        /// <summary>
        /// Starts at zero, so the first Update resizes unless the rect is also zero-sized; it is
        /// stored only in ResizeTableDimensions.
        /// </summary>
        Vector3 lastDimensions;

        static float FindAppropriateCellCount(float dimension, RangeEntry[] rangeEntries, float defaultCount)
        {
            for (int i = 0, max = rangeEntries.Length; i < max; i++)
            {
                var currRange = rangeEntries[i];
                //We assume rangeEntries is ordered with the largest minimum at the start of the list.
                if (currRange.min < dimension)
                {
                    // Example: with mins 800, 400 and 0 and a dimension of 500, 800 fails and 400
                    // is below 500, so its count is used; a dimension of exactly 400 falls through
                    // to the range with min 0.
                    return currRange.cellCount;
                }
            }

            // Reached when no min is strictly below the dimension, for example with an empty
            // ranges array; both callers pass 1.
            return defaultCount;
        }

        public void OnEnable()
        {
            // Sorts the serialized array in place, and only on enable, so ranges edited later are
            // re-sorted only after a re-enable.
            System.Array.Sort<RangeEntry>(ranges, (RangeEntry x, RangeEntry y) =>
            {
                //Order by largest at top of array.
                return System.Collections.Comparer.Default.Compare(y.min, x.min);
            });
        }

        public void Update()
        {
            Vector3[] corners = boundaryRect.localCorners;
            // corners[0] and corners[2] are opposite corners, so the difference spans both width
            // and height; the signs are dropped later with Mathf.Abs.
            Vector3 newDimensions = corners[0] - corners[2];
            if (lastDimensions != newDimensions)
            {
                ResizeTableDimensions();
            }
        }

        public void ResizeTableDimensions()
        {
            if (source == null)
            {
                // Returns before lastDimensions is stored, so Update calls this every frame until
                // a source is assigned.
                return;
            }

            Vector3[] corners = boundaryRect.localCorners;
            lastDimensions = corners[0] - corners[2];

            if (tableScrollOrientation  == DynamicTableOrientation.Horizontal)
            {
                float dimensionToCheck = 0;
                dimensionToCheck = Mathf.Abs(lastDimensions.y);
                source.numberOfRows = FindAppropriateCellCount(dimensionToCheck, ranges, 1f);
                source.NotifyShouldRefresh(false);
            }
            else if (tableScrollOrientation == DynamicTableOrientation.Vertical)
            {
                float dimensionToCheck = 0;
                dimensionToCheck = Mathf.Abs(lastDimensions.x);
                source.numberOfColumns = FindAppropriateCellCount(dimensionToCheck, ranges, 1f);
                source.NotifyShouldRefresh(false);
            }
        }
    }
}
