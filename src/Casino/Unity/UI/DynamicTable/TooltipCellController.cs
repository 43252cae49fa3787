/*
 * Base for cell components that load a pooled tooltip prefab next to a table cell and place it so
 * it stays on screen. LoadTooltipPrefab requests the prefab from PrefabPoolManager.
 * OnTooltipLoaded parks the instance off screen, hooks its deselect event, picks a pointer side
 * and selects its button, then moves it to its final spot a few frames later. Placement compares
 * the cell's data index with the middle of the visible index range, and cells at or past the
 * middle shift the tooltip left or up. Deselecting the tooltip recycles it to the pool, and
 * subclasses react through the Handle hooks.
 */
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;

using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public abstract class TooltipCellController : Behavior, IPoolable
    {
        /// <summary>
        /// Number of frames the tooltip stays at the off-screen position before SetTooltip moves it
        /// into place.
        /// </summary>
        protected const int FramesToWaitBeforeShowingTooltip = 3;
        
        [SerializeField, RequireField]
        protected DynamicTableCell tableCell;
        [SerializeField, RequireField]
        protected UISprite backgroundSprite;

        [SerializeField, RequireField]
        protected string toolTipPrefabName;
        [RequireField, SerializeField]
        //This is how far off the left and bottom screen the ToolTip
        //will be locaed while it is built. Placing offscreen fixes
        //the scaling issues that are encountered when building on screen.
        private Vector3 offscreenLocalPositionToSpawnToolTip = new Vector3(10000f, 10000f, 0);
        [RequireField, SerializeField]
        protected int tooltipPointerHeight = 30;
        [SerializeField, RequireField]
        protected int tooltipButtonHeight = 100;
        //When a tool tip is to be shown for a cell in the second half of a cell list, the tool tip position needs to have an offset by the following so that it will remain completely on-screen.
        [SerializeField, RequireField]
        protected Vector3 tooltipFirstHalfLocalPosition;
        /// <summary>
        /// When false, every cell uses tooltipFirstHalfLocalPosition, although the pointer side
        /// still follows the middle-index test.
        /// </summary>
        [RequireField, SerializeField]
        bool adjustPositionForSecondHalf = true;

        [SerializeField]
        protected bool showTooltipHorizontally = true;
        /// <summary>
        /// True from a successful load until deselection, return to the pool or destruction; while
        /// true, LoadTooltipPrefab does nothing.
        /// </summary>
        bool isTooltipActive = false;

        #region IPoolable implements
        public virtual void OnRetrievedFromPool()
        {
        }

        public virtual void OnReturnedToPool(GameObject instance)
        {
            // Cancels a pending request and clears the active flag so that a reused cell can load
            // a new tooltip.
            CleanReferences();
        }
        #endregion

        protected virtual void OnDestroy()
        {
            CleanReferences();

            // Set only after a tooltip has loaded, so it may still be null here.
            if (tooltipController != null)
            {
                tooltipController.OnTooltipDeselected -= OnTooltipDeselected;
            }
        }
        protected virtual void HandleToolTipPrefabRequested() { }
        /// <summary>
        /// Removes any outstanding request and marks the tooltip inactive; a tooltip already shown
        /// is not recycled here.
        /// </summary>
        private void CleanReferences()
        {
            if(BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            isTooltipActive = false;
        }

        GameObject tooltipGameobject;
        protected TooltipController tooltipController;

        public void LoadTooltipPrefab()
        {
            // The placement midpoint needs the parent view, so nothing is requested without it.
            if (tableCell.parentTableView == null)
            {
                Log.instance.Error("Missing table view in DynamicTableCell reference of ToolTipCellController. Tooltips won't be shown to the user.");
                return;
            }

            if (isTooltipActive == false)
            {
                // isTooltipActive stays false while a load is pending, so an earlier request from
                // this component is removed before the new one is made.
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
                BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, toolTipPrefabName, gameObject.transform, OnTooltipLoaded);
                HandleToolTipPrefabRequested();
            }
        }

        void OnTooltipLoaded(GameObject tooltipPrefab)
        {
           
            // A null instance leaves the state unchanged, so a later call may request again.
            if (tooltipPrefab == null)
            {
                Log.instance.Error("ToolTipCellController failed to load tooltipPrefab={0}. User won't see a tooltip",toolTipPrefabName);
                return;
            }
            tooltipGameobject = tooltipPrefab;
            tooltipGameobject.transform.localPosition = offscreenLocalPositionToSpawnToolTip;
            tooltipController = tooltipGameobject.GetComponent<TooltipController>();

            if (tooltipController == null)
            {
                Log.instance.Error("Missing tooltip controller on the tooltip prefab={0}", toolTipPrefabName);
                // The instance is hidden rather than recycled, and isTooltipActive stays false, so
                // a later call can request again.
                tooltipGameobject.SetActive(false);
                return;
            }

            // Removing before adding keeps a single subscription when the same pooled tooltip is
            // handed to this cell again.
            tooltipController.OnTooltipDeselected -= OnTooltipDeselected;
            tooltipController.OnTooltipDeselected += OnTooltipDeselected;

            isTooltipActive = true;

            // The pointer is chosen now, while the final position is applied only after the frame
            // delay.
            TooltipController.PointerPositions tooltipPointerPosition = GetTooltipPointerPosition();
            //The extra frames after the tool tip is loaded is to give it extra frame to build the tooltip 
            //behind the scenes, out of sight, and hopefully with correct perspective.
            CasinoUtility.InvokeAfterFrames(FramesToWaitBeforeShowingTooltip, this, SetTooltip);
            // The tooltip's button gets input selection at once, while placement waits for the
            // delayed SetTooltip.
            UICamera.selectedObject = tooltipController.buttonDriver;
            tooltipController.EnableTooltipPointer(tooltipPointerPosition);

            HandleTooltipLoaded();
        }

        void SetTooltip()
        {
            Vector3 position = GetTooltipLocalPosition(tooltipController);
            tooltipController.SetTooltipPosition(position);
        }

        int GetMidCellIndex()
        {
            var firstIndex = tableCell.parentTableView.GetFirstViewableCellIndex();
            var lastIndex = tableCell.parentTableView.GetLastViewableCellIndex();
            
            // Example: visible indices 4 to 9 give 6.5, which rounds up to 7; indices 4 to 10 give
            // exactly 7.
            var floatIndex = (firstIndex + lastIndex) / 2.0f;
            return Mathf.CeilToInt(floatIndex);
        }


        Vector3 GetTooltipLocalPosition(TooltipController tooltipController)
        {
            var midCellIndex = GetMidCellIndex();

            if (showTooltipHorizontally)
            {
                // Example: with a middle index of 7, a cell with dataIndex 7 or more shifts left
                // by the tooltip width plus the pointer height plus this cell's background width.
                bool isToolTipInSecondHalf = tableCell.dataIndex >= midCellIndex && adjustPositionForSecondHalf;
                if (isToolTipInSecondHalf)
                {
                    // Force to show on left side.
                    return tooltipFirstHalfLocalPosition - new Vector3(tooltipController.backgroundUiSprite.width + tooltipPointerHeight + backgroundSprite.width, 0, 0);
                }

                return tooltipFirstHalfLocalPosition;
            }

            if (!(tableCell.dataIndex >= midCellIndex && adjustPositionForSecondHalf))
            {
                return tooltipFirstHalfLocalPosition;
            }
            // In vertical mode, second-half cells raise the tooltip by its height plus the pointer
            // and button heights.
            return tooltipFirstHalfLocalPosition + new Vector3(0, tooltipController.backgroundUiSprite.height + tooltipPointerHeight + tooltipButtonHeight, 0);
        }

        /// <summary>
        /// The pointer position at the left edge of the tooltip.
        /// </summary>
        protected virtual TooltipController.PointerPositions GetTooltipPointerPosition()
        {
            var midCellIndex = GetMidCellIndex();
            if(showTooltipHorizontally)
                return (tableCell.dataIndex < midCellIndex) ? TooltipController.PointerPositions.Left : TooltipController.PointerPositions.Right;

            return (tableCell.dataIndex < midCellIndex) ? TooltipController.PointerPositions.UpperLeft : TooltipController.PointerPositions.BottomLeft;
        }

        void OnTooltipDeselected(GameObject tooltip)
        {
            // deactivate tool tip.
            if (isTooltipActive)
            {
                // The guard ignores a deselection that arrives after the tooltip was already
                // recycled or the cell was returned to the pool.
                BehaviorSingleton<PrefabPoolManager>.instance.Recycle(tooltip);
                isTooltipActive = false;
                HandleTooltipDeseleted();
            }
        }

        protected virtual void HandleTooltipDeseleted() { }
        protected abstract void HandleTooltipLoaded();
    }

}
