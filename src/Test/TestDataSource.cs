/*
 * Supplies a dynamic table with values taken straight from inspector fields. It reports itself
 * ready only after the scroll view has a panel, and builds each cell's data on request.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Test
{
	public sealed class TestDataSource : DynamicTableDataSource
	{
		private bool isReady = false;

		public UIScrollView scrollView;
		public string prefabName;
		public Vector2 dimensions;
		public float cellBufferRatio;
		public int startingIndex;
		public int cellCount;
		public float cellNudge;
		
		public int numberOfColumns = 1;
		
		private void Update()
		{
			// isReady makes the initialized event fire only once, on the first frame the panel
			// exists.
			if (isReady == false && scrollView.panel != null)
			{
				isReady = true;
				
				FireInitializedEvent();
			}
		}
		
		public override bool IsInitialized()
		{
			return isReady;
		}

		public override int GetCellCount()
		{
			return cellCount;
		}

		public override Vector2 GetCellDimensions()
		{
			return dimensions;
		}

		public override int GetStartingIndex()
		{
			return startingIndex;
		}

		public override int GetTableDimension(DynamicTableOrientation orientation)
		{
			// Returns numberOfColumns for any orientation.
			return numberOfColumns;
		}

		public override string GetCellPrefabName()
		{
			return prefabName;
		}

		public override float GetCellBufferRatio()
		{
			return cellBufferRatio;
		}

		public override float GetFirstCellPositionNudge()
		{
			return cellNudge;
		}

		public override UIScrollView GetScrollView()
		{
			return scrollView;
		}
		
		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			// Each call builds a new dictionary, so the "random" value for one index changes every
			// time it is asked for.
			return new CheckableDictionary(
				new Dictionary<string, object>()
				{
					{ "index", index.ToString() },
				    { "random", new System.Random().NextDouble().ToString() }
				});
		}
	}
}
