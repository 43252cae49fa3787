/*
 * Tracks whether a cell is selected and raises events for selection changes, drags and scrolls,
 * each passing the owning DynamicTableCell. Setting isSelected always fires cellSelected or
 * cellDeselected, even when the value did not change. OnCellSelected toggles the state, while
 * OnTabSelected only selects.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	[RequireComponent(typeof(Wellezo.Casino.UI.DraggableButtonScript))]
	[RequireComponent(typeof(UIDragScrollView))]
	[RequireComponent(typeof(BoxCollider))]
	public class DynamicTableCellSelection : Behavior {
		public delegate void DynamicTableCellEvent(DynamicTableCell cell);
		public event DynamicTableCellEvent cellSelected;
		public event DynamicTableCellEvent cellDeselected;
		public event DynamicTableCellEvent cellDrag;
		public event DynamicTableCellEvent cellScroll;

		public DynamicTableCell cell;

		private bool selected;

		public void Awake() {
			if(cell == null) {
				// Falls back to a DynamicTableCell on the same object when none is assigned.
				cell = GetComponent<DynamicTableCell>();
			}

			AssertTrue(null != cell, "this.cell was null", "DynamicTable");
		}

		public bool isSelected {
			get { return selected; }
			set {
				selected = value;
				FireEvents();
			}
		}

		public void OnCellSelected() {
			isSelected = !isSelected;
		}

		public void OnTabSelected() {
			if(!isSelected) {
				isSelected = true;
			}
		}

		/// <summary>
		/// The drag and scroll deltas are not passed on; subscribers only learn which cell was
		/// involved.
		/// </summary>
		public void OnDrag(Vector2 delta) {
			if(cellDrag != null) {
				cellDrag (cell);
			}
		}

		public void OnScroll(float delta) {
			if(cellScroll != null) {
				cellScroll (cell);
			}
		}

		private void FireEvents() {
			if(isSelected) {
				if(cellSelected != null) {
					cellSelected(cell);
				}
			} else {
				if(cellDeselected != null) {
					cellDeselected(cell);
				}
			}
		}
	}
}
