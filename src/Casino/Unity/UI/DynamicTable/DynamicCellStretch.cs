/*
 * Keeps the source's cell size across the scroll axis equal to the boundary rect's extent divided
 * by the raw table dimension. Update compares the rect size and that dimension with the last
 * stored values every frame. On a change it calls ResizeSourceCells, which recomputes both values,
 * sets the cell size and asks the source to refresh.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public class DynamicCellStretch : Behavior
	{
		public DynamicPropertyDataSource source;
		public DynamicTableOrientation tableScrollOrientation;
		public UIRect boundaryRect;
		Vector3 lastDimensions;
		float lastCellCount;

		public void Update()
		{
			
			Vector3[] corners = boundaryRect.localCorners;

			// Difference between rect corners 0 and 2. Only the absolute x or y of this difference
			// is used later.
			Vector3 width = corners[0] - corners[2];
			
			if (lastDimensions != width || lastCellCount != source.GetRawTableDimension(tableScrollOrientation))
			{
				ResizeSourceCells();
			}
		}

		public void ResizeSourceCells()
		{
			if(source == null)
			{
				return;
			}

			Vector3[] corners = boundaryRect.localCorners;

			lastCellCount = source.GetRawTableDimension(tableScrollOrientation);

			lastDimensions = corners[0] - corners[2];

			if (tableScrollOrientation == DynamicTableOrientation.Horizontal)
			{
				float newHeight = 0f;

				newHeight = Mathf.Abs (lastDimensions.y);

				// Example: a rect 300 units high with numberOfRows 3 gives cells 100 units high.
				source.cellDimensions.y = newHeight / lastCellCount;

				source.NotifyShouldRefresh();

			}
			else if (tableScrollOrientation == DynamicTableOrientation.Vertical)
			{
				float newWidth = 0f;

				newWidth = Mathf.Abs (lastDimensions.x);

				// Example: a rect 400 units wide with numberOfColumns 2.5 gives cells 160 units
				// wide.
				source.cellDimensions.x = newWidth / lastCellCount;

				source.NotifyShouldRefresh();
			}
		}
	}
}
