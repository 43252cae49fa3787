/*
 * Drives a select-all toggle for a dynamic table. ToggleSelection asks the table view to select or
 * deselect every cell, and the view's selection events then decide whether the selected or
 * unselected icon is shown. State changes only in UpdateStateAndUi, which also forces the first
 * update so both icons start consistent. A refresh of the assigned data source resets the button
 * to unselected.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class DynamicTableViewSelectAllButton : Behavior
    {
        [SerializeField,RequireField] GameObject selectedIcon;
        [RequireField, SerializeField] GameObject unselectedIcon;
        [SerializeField, RequireField] DynamicTableDataSource dynamicTableDataSource;

        /// <summary>
        /// Optional, unlike the other references; without it the icons still reset on refresh, but
        /// the button cannot change the selection.
        /// </summary>
        [SerializeField] DynamicTableView dynamicTableView;

        bool isAllSelected = false;
        /// <summary>
        /// Makes the first UpdateStateAndUi call set the icons even when the value equals the
        /// default false.
        /// </summary>
        bool isInitialSelectionSet = false;

        #region Intialize deinitialize from dynamic table view
        void Awake()
        {
            dynamicTableDataSource.dataSourceRefreshed += ResetIcons;
            if (dynamicTableView != null)
            {
                dynamicTableView.onCellsDeselected += OnCellsDeselected;
                dynamicTableView.onCellsSelected += OnCellsSelected;
            }
        }
         void OnDestroy()
         {
             if (dynamicTableView != null)
             {
                 dynamicTableView.onCellsSelected -= OnCellsSelected;
                 dynamicTableView.onCellsDeselected -= OnCellsDeselected;
             }
             dynamicTableDataSource.dataSourceRefreshed -= ResetIcons;
         }
         #endregion

        void ResetIcons(DynamicViewDataSource dataSource)
        {
            // The event passes the base DynamicViewDataSource, and only refreshes from this
            // button's own source reset it.
            if (dataSource == dynamicTableDataSource)
                UpdateStateAndUi(false);
        }

        public void ToggleSelection()
        {
            // isAllSelected is not changed here; it changes only when the view reports the
            // resulting selection events.
            SetIsAllSelected(!isAllSelected);
        }
        public void SetIsAllSelected(bool isAllSelected)
        {
            if (dynamicTableView != null)
                dynamicTableView.SetAllCellsSelected(isAllSelected);
        }
        #region Handle dynamic table view events
        void OnCellsDeselected(HashSet<int> deslectedCellIndices)
        {
            // An empty deselected set shows the selected icon, and any deselected index shows the
            // unselected one.
            bool isSelected = deslectedCellIndices.Count == 0;
            UpdateStateAndUi(isSelected);
        }
        void OnCellsSelected(HashSet<int> selectedCellIndices)
        {
           
            // Example: with 10 cells in the data source, 10 selected indices show the selected
            // icon and 9 show the unselected one.
            bool isSelected = selectedCellIndices.Count == dynamicTableDataSource.GetCellCount();
            UpdateStateAndUi(isSelected);
        }
        #endregion
        void UpdateStateAndUi(bool isAllSelected)
        {
            // Skips redundant SetActive calls once the initial state has been applied.
            if (this.isAllSelected != isAllSelected || !isInitialSelectionSet)
            {
                isInitialSelectionSet = true;
                this.isAllSelected = isAllSelected;
                selectedIcon.SetActive(this.isAllSelected);
                unselectedIcon.SetActive(!this.isAllSelected);
            }
        }
    }
}
