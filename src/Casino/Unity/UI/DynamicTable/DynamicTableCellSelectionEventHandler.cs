/*
 * Relays a cell's selection state to a PlayMaker FSM by sending the configured selected or
 * deselected event name whenever the selection component fires. It subscribes in Awake and
 * unsubscribes in OnDestroy.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.DynamicTable {
	[RequireComponent(typeof(DynamicTableCellSelection))]
	public class DynamicTableCellSelectionEventHandler : Behavior {
		public string selectedEventName = "OnCellSelected";
		public string deselectedEventName = "OnCellDeselected";
		public PlayMakerFSM fsm;

		private DynamicTableCellSelection select;

		public void Awake() {
			select = GetComponent<DynamicTableCellSelection>();
			AssertTrue(select != null, "this.select was null", "DynamicTable");
			select.cellSelected += HandleCellEvent;
			select.cellDeselected += HandleCellEvent;
		}

		public void Start() {
			AssertTrue(fsm != null, "this.fsm was null", "DynamicTable", "FSM");
			// Sends the event for the initial state once at Start, so the FSM matches the
			// selection from the beginning.
			HandleCellEvent(null);
		}

		public void OnDestroy() {
			select.cellSelected -= HandleCellEvent;
			select.cellDeselected -= HandleCellEvent;
		}

		void HandleCellEvent(DynamicTableCell cell) {
			AssertTrue(fsm != null, "this.fsm was null", "DynamicTable", "FSM");
			// The cell argument is ignored and the current isSelected value is read instead. An
			// empty event name means nothing is sent in that direction.
			if (select.isSelected && !string.IsNullOrEmpty(selectedEventName)) {
				fsm.Fsm.Event(selectedEventName);
			} else if(!select.isSelected && !string.IsNullOrEmpty(deselectedEventName)) {
				fsm.Fsm.Event(deselectedEventName);
			}
		}
	}
}
