/*
 * Shows or hides a selection marker for a pooled table cell, in step with a
 * DynamicTableCellSelection component. A precise button release flips cellSelection.isSelected.
 * The marker itself is set only by that component's selected and deselected events, and again on
 * retrieval from the pool.
 */
using UnityEngine;

using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class DynamicTableViewSelectableCell : Behavior, IPoolable
    {
        [RequireField, SerializeField] GameObject selectedGameObject;
        [SerializeField, RequireField] Wellezo.Casino.UI.ButtonPressedEventHandler buttonHandler;

        [RequireField, SerializeField] DynamicTableCellSelection cellSelection;

        #region Intialize deinitialize from dynamic table view
        void Awake()
        {
            // Subscribed once in Awake rather than on pool retrieval, so the handlers stay
            // attached while the object sits in the pool.
            buttonHandler.onPreciseUpPressed += OnPreciseUp;

            cellSelection.cellSelected += OnCellSelected;
            cellSelection.cellDeselected += OnCellDeselected;
        }
        void OnDestroy()
        {
            cellSelection.cellDeselected -= OnCellDeselected;
            cellSelection.cellSelected -= OnCellSelected;

            buttonHandler.onPreciseUpPressed -= OnPreciseUp;
        }
        #endregion

        #region IPoolable implementations
        public void OnRetrievedFromPool()
        {
            // A reused instance may still show the marker from its previous use, so it is resynced
            // with the current selection.
            UpdateCellSelectionUi(cellSelection.isSelected);
        }
        public void OnReturnedToPool(GameObject instance)
        {
        }
        #endregion

        #region from DynamicTableCellSelection
        void OnPreciseUp()
        {
            // The press only inverts the stored state; the marker updates through the selection
            // events.
            var newSelectionState = !cellSelection.isSelected;
            cellSelection.isSelected = (newSelectionState);
        }

        void OnCellSelected(DynamicTableCell cell)
        {
            UpdateCellSelectionUi(true);
        }
        void OnCellDeselected(DynamicTableCell cell)
        {
            UpdateCellSelectionUi(false);
        }
        #endregion

        #region to update ui
        void UpdateCellSelectionUi(bool isSelected)
        {
            selectedGameObject.SetActive(isSelected);
        }
        #endregion
    }
}
