/*
 * Abstract contract a dynamic table reads from: cell data by index, cell count, cell size, prefab
 * name, scroll view and layout values. The virtual members supply defaults: no preselection, no
 * select-all and no multi-select, a dimension of 1, starting index 0, and selection callbacks that
 * do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public abstract class DynamicTableDataSource : DynamicViewDataSource {
		public const string SelectedCellKey = "selected";

		public abstract CheckableDictionary GetTableCellDataAtIndex(int index);
		public abstract int GetCellCount();
		public abstract Vector2 GetCellDimensions();
		public abstract string GetCellPrefabName();
		public abstract UIScrollView GetScrollView();
		public abstract float GetCellBufferRatio();
		public abstract float GetFirstCellPositionNudge();

		public virtual bool CanPreSelect() {
			return false;
		}

		public virtual bool ShouldPreserveIndexOnRefresh() {
			return false;
		}

		public virtual bool ShouldGoToVector() {
			return false;
		}

		public virtual bool CanSelectAll() {
			return false;
		}

		public virtual bool CanMultiSelect() {
			return false;
		}

		public virtual int GetMaxCellsSelectable() {
			return 0;
		}

		public virtual int GetTableDimension(DynamicTableOrientation orientation) {
			return 1;
		}

		public virtual int GetStartingIndex() {
			return 0;
		}

		public virtual HashSet<int> GetPreSelectedIndices() {
			// Returns null here, whereas GetSelectedIndices returns an empty set.
			return null;
		}

		public virtual HashSet<int> GetSelectedIndices() {
			return new HashSet<int>();
		}

		public virtual void HandleCellsSelected(HashSet<int> cellIndices) { }
		public virtual void HandleCellsDeselected(HashSet<int> cellIndices) { }
		public virtual void HandleMaxCellsSelected(HashSet<int> cellIndices) { }
	}
}
