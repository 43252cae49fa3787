/*
 * Fills a fixed array of cell GameObjects from a DynamicPropertyDataSource. It subscribes to the
 * source's initialized and refreshed events, at Start or through SetDataSource, and unsubscribes
 * in OnDestroy. On each event it sends every non-null item dictionary, in order, to the next
 * available cell as an UpdateFromDictionary message.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Wellezo.Casino.Unity.UI {
	public class DynamicPropertyDataView : Behavior {

		[SerializeField]
		public DynamicPropertyDataSource dataSource;

		// This array defines the things that display
		// your data, ie. text, sprites, etc.
		[SerializeField]
		private GameObject[] cells;

		private void Start () {
			if(dataSource != null) {
				RegisterDataSourceEvents(dataSource);
			}
		}

		private void OnDestroy() {
			if(dataSource != null) {
				UnregisterDataSourceEvents(dataSource);
			}
		}

		/// <summary>
		/// Unsubscribes from the current source first. A null argument only unsubscribes, and the
		/// field still refers to the old source.
		/// </summary>
		public void SetDataSource(DynamicPropertyDataSource newDataSource) {
			if(dataSource != null) {
				UnregisterDataSourceEvents(dataSource);
			}

			if(newDataSource != null) {
				dataSource = newDataSource;
				RegisterDataSourceEvents(dataSource);
				// Fills the cells immediately instead of waiting for the source's next event.
				DataSourceUpdated(dataSource);
			}
		}

		private void RegisterDataSourceEvents(DynamicPropertyDataSource dataSource) {
			if(dataSource == null) {
				return;
			}

			this.dataSource.dataSourceInitialized += DataSourceUpdated;
			this.dataSource.dataSourceRefreshed += DataSourceUpdated;
		}

		private void UnregisterDataSourceEvents(DynamicPropertyDataSource dataSource) {
			if(dataSource == null) {
				return;
			}

			this.dataSource.dataSourceInitialized -= DataSourceUpdated;
			this.dataSource.dataSourceRefreshed -= DataSourceUpdated;
		}

		private void DataSourceUpdated(DynamicViewDataSource dataSource) {
			// Uses the smaller of the two counts. With 5 cells and 8 items, only items 0–4 are
			// considered, and cells beyond the item count keep whatever they showed before.
			int cellCount = Mathf.Min(cells.Length, this.dataSource.GetCellCount());
			int cellIndex = 0;
			for(int i = 0; i < cellCount; ++i) {
				var data = this.dataSource.GetTableCellDataAtIndex(i);
				if(data == null) {
					continue;
				}

				// cellIndex only advances for a cell that received data, so items with null data
				// do not use up a cell.
				var cell = cells[cellIndex];
				if(cell == null) {
					continue;
				}

				if(!cell.activeSelf) {
					cell.SetActive (true);
				}

				// SendMessage reaches the cell's own components, and BroadcastMessage reaches the
				// cell and its children, so components on the cell itself receive the data twice.
				cell.SendMessage("UpdateFromDictionary", data, SendMessageOptions.DontRequireReceiver);
				cell.BroadcastMessage("UpdateFromDictionary", data, SendMessageOptions.DontRequireReceiver);
				cellIndex++;
			}
		}
	}
}
