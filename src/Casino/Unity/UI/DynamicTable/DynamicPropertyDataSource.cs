/*
 * Inspector-configured table data source that loads items through the abstract RefreshItems,
 * passes them through the DynamicTableDataProcessor components on the same object, and announces
 * the result. Each refresh runs as a coroutine that first waits for the end of the frame.
 * NotifyShouldRefresh merges requests that arrive while a refresh is running. The first successful
 * item load sets isInitialized and then fires the initialized event. Each refresh that completes
 * fires the refreshed event. Until initialization, lookups report zero cells and null data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	public abstract class DynamicPropertyDataSource : DynamicTableDataSource {
		public Vector2 cellDimensions = Vector2.zero;

		/// <summary>
		/// Used as the table dimension for the vertical orientation (columns) and the horizontal
		/// orientation (rows). Fractional values are allowed, and GetTableDimension rounds them up.
		/// </summary>
		public float numberOfColumns = 1f;
		public float numberOfRows = 1f;
		public bool canPreSelect;
		public bool shouldPreserveIndex;
		public bool canSelectAll;
		public bool canMultiSelect;
		public int maxSelectableCells;
		public float cellBufferRatio = 1f;
		public string cellPrefabName;
		public UIScrollView scrollView;
		public float cellPositionNudge;

		// Clear this if you don't want the
		// cells to refresh on OnEnable,
		// but at a later time instead.
		protected bool shouldRefreshOnEnable = true;

		/// <summary>
		/// Set for the whole time a WaitAndNotifyRefresh coroutine runs. OnDisable clears it so
		/// that a later request is not dropped.
		/// </summary>
		private bool notifyingRefresh;
		private bool notifyingRefreshOnItems;

		// If we're doing any work here that needs to be done asynchronously,
		// use a flag like this to make sure that all asynchronous work is done
		// before subscribers to our data source initialized event execute theirs.
		private bool isInitialized;

		private IList<CheckableDictionary> items;

		private DynamicTableDataProcessor[] dataProcessors;

		protected abstract IList<CheckableDictionary> RefreshItems();
		protected virtual void Awake() {
			// Processors are collected once, so components added after Awake are not used.
			dataProcessors = GetComponents<DynamicTableDataProcessor>();
		}

		public void OnEnable() {
			if (shouldRefreshOnEnable) {
				// A refresh at enable always reloads the items.
				StartCoroutine(Refresh(true));
			}
		}

		public void OnDisable() {
			notifyingRefresh = false;
		}

		public void NotifyShouldRefresh(bool refreshItems = false) {
			// An inactive object cannot start coroutines, so a request made then is dropped.
			if (!gameObject.activeInHierarchy) {
				return;
			}

			// A call made while a refresh is running records that items were asked for; that
			// refresh then runs once more to read them.
			if (notifyingRefresh) {
				if (refreshItems && !notifyingRefreshOnItems) {
					notifyingRefreshOnItems = true;
				}

				return;
			}

			StartCoroutine(WaitAndNotifyRefresh(refreshItems));
		}

		void ApplyProcessors<T>(T items, DynamicTableDataProcessor[] processors) where T : IEnumerable<CheckableDictionary> {
			// Sorts the stored processor array in place by ascending priority. That order also
			// sets the sorter order used by the chained comparison below.
			Array.Sort(processors, (x, y) => Comparer.Default.Compare(x.priority, y.priority));
			IEnumerable<CheckableDictionary> temp = items;

			foreach (var processor in processors) {
				// Disabled processors are skipped. Sorters are skipped here too, because they are
				// combined below into one comparison in which later sorters only break ties.
				if (!processor.enabled || processor is DynamicTableDataSorter) continue;

				temp = processor.Apply(temp);
			}

			// Reuses the pipeline's list when the result is a List, so a List returned by
			// RefreshItems can itself be sorted. Otherwise the items are copied.
			var newItems = temp as List<CheckableDictionary> ?? new List<CheckableDictionary>(temp);
			var comparison = processors.GetChainComparison();
			if (comparison != null) {
				newItems.Sort(comparison);
			}

			this.items = newItems;
		} 

		IEnumerator WaitAndNotifyRefresh(bool refreshItems) {
			notifyingRefresh = true;
			notifyingRefreshOnItems = false;
			// Waiting for the inner refresh keeps notifyingRefresh set until that refresh ends.
			yield return StartCoroutine(Refresh(refreshItems));
			notifyingRefresh = false;
			if (notifyingRefreshOnItems) {
				NotifyShouldRefresh(true);
			}
		}

		IEnumerator Refresh(bool refreshItems) {
			yield return new WaitForEndOfFrame();

			if (refreshItems) {
				IList<CheckableDictionary> items;
				try {
					items = RefreshItems();
				} catch (Exception e) {
					items = new List<CheckableDictionary>();
					Log.instance.Error("DynamicPropertyDataSource encountered exception while refreshing items exception={0}", e);
					yield break;
				}

				// A null result skips processing and initialization, but the refresh event still
				// fires.
				if (items != null) {
				// Store reference to final items
					ApplyProcessors(items, dataProcessors);

					if (!isInitialized) {
						isInitialized = true;
						yield return new WaitForEndOfFrame();
						FireInitializedEvent();
					}

					yield return new WaitForEndOfFrame();
				}

			}

			FireRefreshEvent();
		}

		public override bool IsInitialized() {
			return isInitialized;
		}

		public override bool CanPreSelect() {
			return canPreSelect;
		}

		public override bool ShouldPreserveIndexOnRefresh() {
			return shouldPreserveIndex;
		}

		public override bool CanSelectAll() {
			return canSelectAll;
		}

		public override bool CanMultiSelect() {
			return canMultiSelect;
		}

		public override int GetMaxCellsSelectable() {
			return maxSelectableCells;
		}

		public override Vector2 GetCellDimensions() {
			return cellDimensions;
		}

		public override int GetTableDimension(DynamicTableOrientation orientation) {
			return Mathf.CeilToInt(GetRawTableDimension(orientation));
		}

		public float GetRawTableDimension(DynamicTableOrientation orientation) {
			float dimension;

			switch(orientation) {
				case DynamicTableOrientation.Horizontal:
					dimension = numberOfRows;
					break;
				case DynamicTableOrientation.Vertical:
					dimension = numberOfColumns;
					break;
				default:
					// Other orientations fall back to the base value of 1.
					dimension = base.GetTableDimension(orientation);
					break;
			}

			// Clamped to at least 1, so a count of 0 or less acts as 1. For example, 2.5 rows
			// returns 2.5 here and 3 from GetTableDimension.
			return Mathf.Max(1f, dimension);
		}

		public override string GetCellPrefabName() {
			return cellPrefabName;
		}

		public override UIScrollView GetScrollView() {
			return scrollView;
		}

		public override float GetCellBufferRatio() {
			return cellBufferRatio;
		}

		public override float GetFirstCellPositionNudge() {
			return cellPositionNudge;
		}

		public override CheckableDictionary GetTableCellDataAtIndex(int index) {
			if (isInitialized) {
				// An index out of range logs a warning and returns null instead of throwing.
				if (index < 0 || index >= items.Count) {
					Log.instance.Warning("DynamicPropertyDataSource: Index for items is invalid.");
					return null;
				}

				return items[index];
			}

			return null;
		}

		public override int GetCellCount() {
			if (isInitialized) {
				return items.Count;
			}

			return 0;
		}
	}
}
