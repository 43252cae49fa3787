/*
 * Displays a long list of data entries in a UIScrollView while keeping only a fixed pool of cell
 * objects, and rebinds those cells to new data indices as the view scrolls. SetDataSource reads
 * layout and selection settings from the data source, waiting for its dataSourceInitialized event
 * if it is not ready, and sizes an invisible bounds widget to the full content extent.
 * ResetCellsFromDataSource then requests the pooled cells from PrefabPoolManager, optionally
 * staggered. OnCellLoaded places each arriving cell, and once the pool is full OnAllCellsLoaded
 * unlocks scrolling, applies preselection and clears isInitializing. After that, drag, scroll and
 * a polling coroutine all lead to OnLocationChanged, which shifts the window of loaded data
 * indices and moves cells between its ends, keeping data index i in cells[i % cells.Count].
 * Selection is tracked in the cellsSelected and cellsDeselected sets and pushed to the data source
 * through the onCellsSelected and onCellsDeselected events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Enums;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
	/// <summary>
	/// DynamicTableView requires a dataSource of class DynamicTableDataSource.  This dataSource can be configured within the Editor and the 
	/// specified dataSource's SetDataSource() must be called before Enabling a DynamicTableView.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class DynamicTableView : Behavior
	{
		/// <summary>
		/// Channel name passed to Log.instance.Channel for the scroll and recycling trace messages
		/// below.
		/// </summary>
		public const string LogChannel = "DynamicTableView";
		
		public delegate void DynamicTableViewInitializationHandler(DynamicTableView view);
		public delegate void OnTableViewFinishedScrollingCallback();		
		public delegate void DynamicTableViewCellEvent (HashSet<int> cellIndices);
		public delegate void VisibleCellIndexesChangedHandler(int firstVisibleIndex, int lastVisibleIndex);
		public event VisibleCellIndexesChangedHandler VisibleCellIndexesChanged;
		
		/// <summary>
		/// Sentinel held by firstVisibleCellIndex and lastVisibleCellIndex until
		/// CheckForVisibleCellChange has computed a visible range, and restored at the start of
		/// every SetDataSource call.
		/// </summary>
		public const int NoLastVisibleCellIndex = -1;
		
		private const float DefaultGoToIndexScrollSpeed = 5.0f;
		/// <summary>
		/// Depth of the invisible bounds widget; -1 keeps it beneath the cells, whose fallback
		/// EmptyWidget gets depth 0 in OnCellLoaded.
		/// </summary>
		private const int BoundsCellDepth = -1;
		
		public event DynamicTableViewInitializationHandler onTableBeginInitializing;
		public event DynamicTableViewInitializationHandler onTableInitialized;
		public event DynamicTableViewCellEvent onCellsSelected;
		public event DynamicTableViewCellEvent onCellsDeselected;
		public event DynamicTableViewCellEvent onMaxCellsSelected;

		[SerializeField]
		public DynamicTableDataSource dataSource = null;
		
		[SerializeField]
		protected GameObject loadingSpinner = null;		
		[SerializeField]
		protected float goToIndexScrollSpeed = DefaultGoToIndexScrollSpeed;
		[SerializeField]
		protected float goToIndexUpdateDelaySeconds = 0;
		
		[SerializeField]
		protected int cellStaggerInMilliseconds = 0;
		
		[SerializeField]
		protected GameObject selectAllButtonAnchor = null;
		[SerializeField]
		protected DynamicTableOrientation orientation = DynamicTableOrientation.Vertical;
		[SerializeField]
		protected Alignment horizontalAlignment;
		
		/// <summary>
		/// Invisible widget sized in InitBoundsCell to the whole content extent, so the scroll
		/// view's bounds cover every data row even though only the pooled cells exist. It is
		/// created once and reused across data source changes.
		/// </summary>
		private UIWidget boundsCell = null;
		protected UIScrollView scrollView = null;
		protected List<DynamicTableCell> cells;

		protected UIPanel scrollViewPanel
		{
			get
			{
				if (scrollView == null)
				{
					return null;
				}
				
				// Prefers the scroll view's own panel reference and falls back to a UIPanel on the
				// same object; null while no scroll view has been obtained from a data source.
				return scrollView.panel ?? scrollView.GetComponent<UIPanel>();
			}
		}
		
		/// <summary>
		/// Size of the cell pool: rows fitting the view times cellBufferRatio times
		/// numberOfColumns, trimmed to a multiple of numberOfColumns and capped at the data count
		/// (see ResetCellsFromDataSource).
		/// </summary>
		private int maxCellCount = 0;
		/// <summary>
		/// Cells delivered so far by the prefab pool in the current load; OnLocationChanged does
		/// nothing until this equals maxCellCount.
		/// </summary>
		private int cellsLoadedCount = 0;
		/// <summary>
		/// Count of cells across the secondary axis: columns for a vertical table, rows for a
		/// horizontal one. Read from GetTableDimension and asserted to be positive.
		/// </summary>
		private int numberOfColumns = 1;
		/// <summary>
		/// Data index of the first pooled cell; the pool covers indices firstCellIndex through
		/// firstCellIndex + cells.Count - 1, and the cell for index i sits in cells[i %
		/// cells.Count].
		/// </summary>
		protected int firstCellIndex = 0;
		/// <summary>
		/// When true, a refresh keeps the current scroll position instead of resetting it to the
		/// recorded start position and clip offset.
		/// </summary>
		private bool canPreserveIndexOnRefresh = false;
		
		[SerializeField]
		private bool refreshTableOnEnable = true;
		
		private bool enableSelectAll = false;
		
		/// <summary>
		/// Scroll view position and panel clip offset recorded in SetDataSource; GoToIndex measures
		/// its targets from scrollViewStartPosition.
		/// </summary>
		private Vector3 scrollViewStartPosition;
		private Vector2 panelStartingClipOffset;
		
		private bool allowMultiSelect = false;
		private int maxCellsSelectable = 0;		
		private int firstVisibleCellIndex = NoLastVisibleCellIndex;
		private int lastVisibleCellIndex = NoLastVisibleCellIndex;
		/// <summary>
		/// How many view lengths of cells to keep in the pool; it also sets the tolerance band in
		/// OnLocationChanged before the window is shifted. Overwritten from the data source in
		/// SetDataSource.
		/// </summary>
		private float cellBufferRatio = 2.0f;
		/// <summary>
		/// Clip offset seen on the previous poll of PeriodicViewUpdateLoop; zeroed in
		/// SetDataSource.
		/// </summary>
		private Vector2 lastOffset = Vector2.zero;
		
		/// <summary>
		/// Selection state per data index, including indices outside the pooled window.
		/// ResetCellsFromDataSource puts each index in exactly one set, while the single-select
		/// path in HandleCellSelected clears both.
		/// </summary>
		private HashSet<int> cellsSelected = new HashSet<int>();
		private HashSet<int> cellsDeselected = new HashSet<int>();
		private bool areAllCellsSelected = false;

		/// <summary>
		/// True from SetDataSource until OnAllCellsLoaded; while set, OnLocationChanged returns at
		/// once, so scroll moves made during loading do not recycle cells.
		/// </summary>
		private bool isInitializing = false;
		/// <summary>
		/// Keeps PeriodicViewUpdateLoop running; GoToVector starts the loop only when this is
		/// false.
		/// </summary>
		private bool isAutoUpdating = false;
		
		/// <summary>
		/// Horizontal offset added to each cell's x position in vertical layout only; horizontal
		/// layout ignores it.
		/// </summary>
		[RequireField][SerializeField]
		public int xOffSet;

		private void Awake()
		{
			// Falls back to a data source on the same object. Table events are hooked here so
			// selection events reach it; SetDataSource unhooks them before hooking again, so the
			// handlers are not added twice.
			if (dataSource == null)
			{
				dataSource = GetComponent<DynamicTableDataSource>();
			}

			RegisterTableEvents(dataSource);
		}
		
		// Use this for initialization
		private void Start ()
		{
			// Unity runs OnEnable before Start, so with refreshTableOnEnable set, SetDataSource
			// may already have begun loading here. In that case Start only shows the spinner and
			// raises onTableBeginInitializing, and it calls SetDataSource itself only when no load
			// is in progress.
			if (isInitializing)
			{
				EnableLoadingSpinner(true);
				if (onTableBeginInitializing != null)
				{
					onTableBeginInitializing(this);
				}
			}

			if (dataSource != null && isInitializing == false)
			{
				SetDataSource(dataSource);
			}
		}
		
		private void OnEnable()
		{
			// Re-enabling the object reloads the whole table unless refreshTableOnEnable is off or
			// a load is already pending.
			if (dataSource != null && isInitializing == false && refreshTableOnEnable)
			{
				SetDataSource(dataSource);
			}
		}
		
		private void OnDestroy()
		{
			// Releases the subscriptions in both directions between view and data source, the drag
			// callback, outstanding pool requests, and delayed stagger calls made with this view
			// as requester.
			if (dataSource != null)
			{
				UnregisterDataSourceEvents();
				UnregisterTableEvents(dataSource);
			}
			
			if (scrollView != null)
			{
				scrollView.onDragFinished -= OnDragFinished;
			}

			if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
			{
				BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
			}

			CasinoUtility.CancelInvokeByRequester(this);
		}

		/// <summary>
		/// Moves the table view to place an specied index in the center.  If the index is within half the viewable cell count
		/// from the edge of the table, that index will not be centered and will be close to the edge
		/// </summary>
		/// <param name='index'>
		/// Index to go to.
		/// </param>		
		/// <param name='onFinishCallback'>
		/// Callback to handle completed scrolling.
		/// </param>
		public virtual void GoToIndex(int index, OnTableViewFinishedScrollingCallback onFinishCallback)
		{
			// rowNumber is an integer division assigned to a float, so it is a whole row. With
			// three columns, an index 14 that stays the top index gives row 4, and a vertical
			// table with 100-high cells targets the start position plus 400 on y; horizontal
			// tables move the opposite way on x.
			int topCellIndex = GetTopCellIndex(index);
			float rowNumber = topCellIndex / numberOfColumns;
			Vector3 off = scrollViewStartPosition;
			
			if (orientation == DynamicTableOrientation.Vertical)
			{
				off += new Vector3(0f, rowNumber * dataSource.GetCellDimensions().y);
			}
			else
			{
				off += new Vector3(-rowNumber * dataSource.GetCellDimensions().x, 0f);
			}
			
			GoToVector(off, onFinishCallback);
		}

		protected virtual void GoToVector(Vector3 targetPosition, OnTableViewFinishedScrollingCallback onFinishCallback)
		{
			// Coroutines cannot start on an inactive object, so the polling loop is only started
			// when the table is active in the hierarchy and not already polling.
			if (!isAutoUpdating && gameObject.activeInHierarchy)
			{
				isAutoUpdating = true;
				StartCoroutine(PeriodicViewUpdateLoop());
			}
			
			// Moves by the difference between the target and the current panel position; the
			// window update and the callback then run in this same call, right after MoveRelative.
			scrollView.MoveRelative(targetPosition - scrollViewPanel.transform.localPosition);
			OnScrollViewFinishedMovement(onFinishCallback);
		}

		public int GetCellCount()
		{
			return (cells != null) ? cells.Count : 0;			
		}
		
		private IEnumerator PeriodicViewUpdateLoop()
		{
			// Polls the panel's clip offset every goToIndexUpdateDelaySeconds and updates the
			// window only when the offset has changed since the last poll. The loop ends once
			// isAutoUpdating is cleared or the scroll view is lost.
			while (isAutoUpdating && scrollView != null)
			{
				if (lastOffset != scrollViewPanel.clipOffset)
				{
					OnLocationChanged();
				}
				lastOffset = scrollViewPanel.clipOffset;
				
				yield return new WaitForSeconds(goToIndexUpdateDelaySeconds);
			}
		}
		
		/// <summary>
		/// Sets the data source for this DynamicTableView. This can be specified within the Editor or factory methods instantiating DynamicTableViews.
		/// </summary>
		/// <param name='newDataSource'>
		/// New data source.
		/// </param>
		public void SetDataSource(DynamicViewDataSource newDataSource)
		{
			AssertTrue(newDataSource != null, "newDataSource was null", "DynamicTable");

			DynamicTableDataSource tableDataSource = newDataSource as DynamicTableDataSource;
			
			AssertTrue(tableDataSource != null, "newDataSource was not DynamicTableDataSource", "DynamicTable");
			
			//sometimes when SetDataSource() is called directly (without showing) and if fewer cells are reloaded 
			//than previously existed, firstVisibleCellIndex and lastVisibleCellIndex can be set to bogus values. 
			//Hence reset those values here
			firstVisibleCellIndex = NoLastVisibleCellIndex;
			lastVisibleCellIndex = NoLastVisibleCellIndex;
			isAutoUpdating = false;
			lastOffset = Vector2.zero;
			
			//stop updates on the old data source before we get a new one
			if (dataSource != null)
			{
				UnregisterDataSourceEvents();
				UnregisterTableEvents(dataSource);
			}
			
			dataSource = tableDataSource;
			RegisterTableEvents(dataSource);
			// Drops any dataSourceInitialized or dataSourceRefreshed subscription already on the
			// new source, so repeated calls with the same source, including the re-entry from
			// dataSourceInitialized, do not subscribe twice.
			UnregisterDataSourceEvents();
			isInitializing = true;
			
			// An uninitialized source shows the spinner and re-enters SetDataSource through
			// dataSourceInitialized once it is ready; nothing else is set up until then.
			if (dataSource.IsInitialized() == false)
			{
				EnableLoadingSpinner(true);
				dataSource.dataSourceInitialized += SetDataSource;
				
				return;
			}
			
			EnableLoadingSpinner(false);
			
			dataSource.dataSourceRefreshed += RefreshDataSource;
			
			canPreserveIndexOnRefresh = dataSource.ShouldPreserveIndexOnRefresh();
			
			if (scrollView != null)
			{
				// Only a repeat call reaches this block, since scrollView is null before the first
				// successful setup; unless the index is preserved, the view goes back to its
				// recorded start.
				if (!canPreserveIndexOnRefresh)
				{
					scrollView.transform.localPosition = scrollViewStartPosition;
					scrollViewPanel.clipOffset = panelStartingClipOffset;
				}
				
				scrollView.onDragFinished -= OnDragFinished;
			}
			
			// numberOfColumns must be known before ResetCellsFromDataSource, which divides by it
			// and takes remainders with it.
			numberOfColumns = dataSource.GetTableDimension(orientation);
			AssertTrue(numberOfColumns > 0, "this.numberOfColumns is <= 0", "DynamicTable");
			
			scrollView = dataSource.GetScrollView();
			AssertTrue(scrollView != null, "this.scrollView was null", "DynamicTable");
			
			allowMultiSelect = dataSource.CanMultiSelect();
			enableSelectAll = dataSource.CanSelectAll();
			maxCellsSelectable = dataSource.GetMaxCellsSelectable();
			cellBufferRatio = dataSource.GetCellBufferRatio();
			
			scrollView.onDragFinished += OnDragFinished;
			
			// WhenDragging is kept; any other scroll bar mode is forced to OnlyIfNeeded.
			if (scrollView.showScrollBars != UIScrollView.ShowCondition.WhenDragging)
			{
				scrollView.showScrollBars = UIScrollView.ShowCondition.OnlyIfNeeded;
			}
			
			// Captured after the optional reset above, so a preserved position becomes the new
			// start that GoToIndex measures from.
			scrollViewStartPosition = scrollView.transform.localPosition;
			panelStartingClipOffset = scrollViewPanel.clipOffset;
			
			if (boundsCell == null)
			{
				CreateBoundsCell();
			}
			ResetCellsFromDataSource();
		}
		
		private void RefreshDataSource(DynamicViewDataSource dataSource)
		{
			//we just care to refresh
			ResetCellsFromDataSource();
		}
		
		private void ResetHorizontalAlignment()
		{
			switch (horizontalAlignment)
			{
				case Alignment.CenterThenLeft:
				{
					if (maxCellCount > GetViewableCellCount())
					{
						horizontalAlignment = Alignment.Left;
					}
					else
					{
						horizontalAlignment = Alignment.Center;
					}
				}
				break;
			}
		}
		
		private void ResetCellsFromDataSource()
		{
			int totalCells = dataSource.GetCellCount();
			
			cellsSelected.Clear();
			cellsDeselected.Clear();
			HashSet<int> initialSelectStates = dataSource.GetSelectedIndices();
			
			// Rebuilds both selection sets from the data source, so every index from 0 to
			// totalCells - 1 lands in exactly one of them.
			for (int i = 0; i < totalCells; i++)
			{
				if (initialSelectStates.Contains(i))
				{
					cellsSelected.Add(i);
				}
				else
				{
					cellsDeselected.Add(i);
				}
			}
			
			Vector2 cellDimensions = dataSource.GetCellDimensions();
			float numberOfRows;
			
			if (orientation == DynamicTableOrientation.Vertical)
			{
				AssertTrue(cellDimensions.y > 0, "cellDimensions.y={0} is <= 0", cellDimensions.y , "DynamicTable");
				numberOfRows = scrollViewPanel.GetViewSize().y / cellDimensions.y;
			}
			else
			{
				AssertTrue(cellDimensions.x > 0, "cellDimensions.x={0} is <= 0", cellDimensions.x , "DynamicTable");
				numberOfRows = scrollViewPanel.GetViewSize().x / cellDimensions.x;
			}
			
			// Example: a 550-high view with 100-high cells gives 5.5 rows; with cellBufferRatio
			// 1.5 and 4 columns that is 33, trimmed to 32 so the pool holds whole rows, then
			// capped at the data count. A pool equal to the data count can never shift, so any
			// pool that does shift is a whole number of rows.
			maxCellCount = Mathf.RoundToInt(numberOfRows * cellBufferRatio * numberOfColumns);
			maxCellCount -= maxCellCount % numberOfColumns;
			maxCellCount = Mathf.Min(totalCells, maxCellCount); //there may not be as many cells as we have to load
			
			// CenterThenLeft is resolved into Left or Center and written back into the field, so
			// later refreshes keep that choice instead of deciding again.
			ResetHorizontalAlignment();
			
			//we want to load cells around a starting index
			firstCellIndex = GetStartingCellLoadIndex();
			
			//set our cell objects to disabled and recycled.  We must also set them back to null since we are not clearing the cells collection
			if (cells != null)
			{
				// Detaches events from each previous cell and hands its object back to the pool
				// before the pool list is rebuilt below.
				var poolManager = BehaviorSingleton<PrefabPoolManager>.instance;
				
				for (int i = 0, cellCount = cells.Count; i < cellCount; i++)
				{
					DynamicTableCell dtcell = cells[i];
					
					if ((dtcell != null) && (dtcell.gameObject != null))
					{
						UnregisterCellEvents(dtcell);
						poolManager.Recycle(cells[i].gameObject);							
					}
				}
			}
			
			InitBoundsCell(cellDimensions, totalCells);
			
			// Movement stays locked with zero custom movement until OnAllCellsLoaded lets
			// InitializeScrollView decide whether scrolling is needed.
			scrollView.customMovement = new Vector2(0,0);
			scrollView.movement = UIScrollView.Movement.Custom;
			// Position before any reset. With ShouldGoToVector the view is sent straight back to
			// it, otherwise to the data source's starting index; isInitializing is still true, so
			// neither move recycles cells yet.
			Vector3 currentOffset = scrollView.transform.localPosition;
			
			if (!canPreserveIndexOnRefresh)
			{
				scrollView.ResetPosition();
			}
			
			if (dataSource.ShouldGoToVector())
			{
				GoToVector (currentOffset, null);
			}
			else
			{
				GoToIndex(dataSource.GetStartingIndex(), null);
			}
			
			int numberOfCellsToLoad = System.Math.Min(maxCellCount, dataSource.GetCellCount());
			// A list of nulls whose slots OnCellLoaded fills as prefabs arrive;
			// numberOfCellsToLoad equals maxCellCount because maxCellCount is already capped at
			// the data count.
			cells = new List<DynamicTableCell>(new DynamicTableCell[numberOfCellsToLoad]);
			
			cellsLoadedCount = 0;
			
			// Cancels staggered requests and pool requests left from an earlier load; a stale
			// prefab that still arrives is discarded by OnCellLoaded.
			CasinoUtility.CancelInvokeByRequester(this);
			BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
			
			// An empty pool finishes loading at once, since no OnCellLoaded call will come to
			// complete it.
			if (0 >= maxCellCount)
			{
				OnAllCellsLoaded();
			}
			else
			{
				string prefabName = dataSource.GetCellPrefabName();
				for (int i = 0; i < maxCellCount; i++)
				{
					//Stagger delay in displaying cells so animations run staggered, but throw out current request if a new request is initiated
					if (0 < cellStaggerInMilliseconds)
					{
						// Request i is delayed by i * cellStaggerInMilliseconds, for example 0, 50
						// and 100 ms for a 50 ms stagger.
						CasinoUtility.InvokeAfterDelay(this, (i*cellStaggerInMilliseconds), () => this.RequestCellPrefab(prefabName));
					}
					else
					{
						RequestCellPrefab(prefabName);
					}
				}
			}
		}
		
		private bool SetupCellFromDataSource(DynamicTableCell dynamicTableCell)
		{
			// Rebinds a pooled cell to its current dataIndex. It reconciles both selection sets
			// with the data source's selected indices, resets the cell's content from
			// GetTableCellDataAtIndex and mirrors the selection on its DynamicTableCellSelection.
			// It returns true when either set changed, which OnLocationChanged uses to decide
			// whether to fire selection events.
			bool changed = false;
			
			if (dynamicTableCell == null)
			{
				Log.instance.Error("DyanmicTableView SetupCellFromDataSource ignoring null cell");
				return changed;
			}
			
			int index = dynamicTableCell.dataIndex;
			
			bool isSelected = dataSource.GetSelectedIndices().Contains(index);
			
			if (isSelected)
			{
				changed |= cellsSelected.Add(index);
				changed |= cellsDeselected.Remove(index);
			}
			else
			{
				changed |= cellsSelected.Remove(index);
				changed |= cellsDeselected.Add(index);
			}
			
			dynamicTableCell.ResetWithDictionary(dataSource.GetTableCellDataAtIndex(index));
			DynamicTableCellSelection cellSelection = dynamicTableCell.gameObject.GetComponent<DynamicTableCellSelection>();
			
			if (cellSelection == null)
			{
				return changed;
			}
			
			cellSelection.isSelected = isSelected;
			return changed;
		}
		
		private void CreateBoundsCell()
		{
			GameObject cell = new GameObject("boundsCell");
			
			cell.AddComponent<BoxCollider>();
			// The collider plus UIDragScrollView let drags on empty content space drive the scroll
			// view; autoResizeBoxCollider keeps the collider matching the size set in
			// InitBoundsCell.
			cell.AddComponent<UIDragScrollView>();
			
			boundsCell = cell.AddComponent<UIWidget>();
			boundsCell.depth = BoundsCellDepth;
			boundsCell.autoResizeBoxCollider = true;
		}
		
		private int GetMaxCellsAlongPrimaryDimension()
		{
			int totalCells = dataSource.GetCellCount();
			// Rows of data for a vertical table (columns for a horizontal one), rounded up: 10
			// cells in 3 columns give 4.
			int maxCellsAlongPrimaryDimension = totalCells / numberOfColumns;
			if (totalCells % numberOfColumns != 0)
			{
				maxCellsAlongPrimaryDimension++;
			}
			
			return maxCellsAlongPrimaryDimension;
		}
		
		private void InitBoundsCell(Vector2 cellDimensions, int totalCells)
		{
			int maxCellsAlongPrimaryDimension = GetMaxCellsAlongPrimaryDimension();
			// Cells across the secondary axis; fewer than numberOfColumns only when the whole data
			// set does not fill one row.
			int numberOfShownCells = (totalCells < numberOfColumns) ? totalCells : numberOfColumns;
			
			int primaryDimensionIndex;
			int secondaryDimensionIndex;
			
			if (orientation == DynamicTableOrientation.Vertical)		
			{
				primaryDimensionIndex = 1;
				secondaryDimensionIndex = 0;
				
				boundsCell.pivot = UIWidget.Pivot.Top;
				
				// Centers the bounds widget over the columns, whose cells sit at x = column *
				// width: 3 columns of width 100 give x = (1.5 - 0.5) * 100 = 100, halfway between
				// 0 and 200. The top pivot goes half a cell above the first cell's center.
				float xPosition = ((numberOfShownCells / 2.0f) - 0.5f) * dataSource.GetCellDimensions()[secondaryDimensionIndex];
				float yPosition = dataSource.GetFirstCellPositionNudge() + (cellDimensions.y / 2.0f);
				boundsCell.transform.localPosition = new Vector3(xPosition, yPosition , 0);
			}
			else
			{
				primaryDimensionIndex = 0;
				secondaryDimensionIndex = 1;
				
				boundsCell.pivot = UIWidget.Pivot.Center;
				
				float boundsCellWidth = cellDimensions[primaryDimensionIndex] * maxCellsAlongPrimaryDimension;
				float viewWidth = scrollViewPanel.GetViewSize().x;
				
				// With a center pivot, this puts the widget's left edge at -viewWidth / 2: content
				// 1000 wide in a 600 view gives x = 200, spanning -300 to 700. The y value centers
				// it over rows placed downward at -row * height.
				float xPosition = (boundsCellWidth - viewWidth) / 2.0f;
				float yPosition = -(numberOfShownCells / 2.0f - 0.5f) * (dataSource.GetCellDimensions()[secondaryDimensionIndex]);
				
				boundsCell.transform.localPosition = new Vector3(xPosition, yPosition, 0);
			}
			
			Vector2 boundsCellDimensions = Vector2.zero;
			boundsCellDimensions[primaryDimensionIndex] = cellDimensions[primaryDimensionIndex] * maxCellsAlongPrimaryDimension;
			boundsCellDimensions[secondaryDimensionIndex] = cellDimensions[secondaryDimensionIndex] * numberOfShownCells;
			
			// Parented under the panel, the same parent the cells are requested with, keeping the
			// local position set above.
			boundsCell.gameObject.SetParentKeepLocalTransformation(scrollViewPanel.gameObject.transform);
			
			// The int casts truncate fractional sizes.
			boundsCell.SetDimensions((int)boundsCellDimensions.x, (int)boundsCellDimensions.y);
		}
		
		private void RequestCellPrefab(string prefabName)
		{
			// Asks the pool for one instance under the panel; OnCellLoaded receives it, possibly
			// later, and RemovePrefabRequest(this) can cancel it.
			BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, prefabName, scrollViewPanel.gameObject.transform, OnCellLoaded);
		}
		
		protected virtual void OnCellLoaded(GameObject prefab)
		{
			AssertTrue(prefab != null, "prefab was null", "DynamicTable");
			AssertTrue(prefab.GetComponent<DynamicTableCell>() != null, "no DynamicTableCell found on prefab", "DynamicTable");
			
			// Discards prefabs from an older request: one whose name no longer matches the current
			// cell prefab, or any that arrives after the pool is full.
			if (prefab.name.Equals(dataSource.GetCellPrefabName()) == false || cellsLoadedCount >= maxCellCount)
			{
				Destroy(prefab);
				return;
			}
			
			float cellHeight = dataSource.GetCellDimensions().y;
			float cellWidth = dataSource.GetCellDimensions().x;
			
			// Each arrival takes the next data index after those already placed, whatever request
			// it answers.
			int cellIndex = firstCellIndex + cellsLoadedCount;
			
			if (orientation == DynamicTableOrientation.Vertical)
			{
				float firstCellOffset = dataSource.GetFirstCellPositionNudge();

				float xOffset = this.xOffSet;
				float yOffset = firstCellOffset - cellHeight * cellIndex;

				if(numberOfColumns != 0)
				{
					// Example: cellIndex 7 with 3 columns, 100-wide and 80-high cells and no nudge
					// lands in column 1, row 2, at x = 100 + xOffSet and y = -160; rows go
					// downward from GetFirstCellPositionNudge.
					xOffset = (cellIndex % numberOfColumns) * cellWidth + this.xOffSet;
					yOffset = (cellIndex / numberOfColumns) * (cellHeight * -1.0f) + firstCellOffset;
				}

				prefab.transform.localPosition = new Vector3(xOffset, yOffset, prefab.transform.localPosition.z);
			}
			else
			{
				Vector3 viewCenter = scrollViewPanel.transform.localPosition;
				Vector2 viewSize = scrollViewPanel.GetViewSize();
				float halfWidth = viewSize.x * 0.5f;
				float firstCellOffset = 0.0f;
				
				// Number of visual columns the whole data set needs in horizontal layout, rounded
				// up.
				int numberOfColumnNeeded = (int)Math.Ceiling((float)dataSource.GetCellCount() / (float)numberOfColumns);
				switch (horizontalAlignment)
				{
				case Alignment.Left:
					{
						// Left puts the first column's center half a cell in from the view's left
						// edge.
						firstCellOffset = viewCenter.x - halfWidth + (cellWidth * 0.5f);
					}
					break;
				case Alignment.Center:
					{
						// Center spreads all needed columns evenly about the view center: 5
						// columns of width 100 start at center.x - 200 and end at center.x + 200.
						firstCellOffset = viewCenter.x - ((numberOfColumnNeeded - 1) * cellWidth * 0.5f);
					}
					break;
				case Alignment.Right:
					{
						// Right puts the last needed column's center half a cell in from the
						// view's right edge.
						firstCellOffset = viewCenter.x + halfWidth - ((numberOfColumnNeeded - 0.5f) * cellWidth);
					}
					break;
				default:
					Log.instance.Error("DynamicTableView.OnCellLoaded: unsupporte horizontal alignment={0}!", horizontalAlignment);
					firstCellOffset = viewCenter.x - halfWidth + (cellWidth * 0.5f);
					break;
				}

				// Horizontal layout fills each column top to bottom: cellIndex / numberOfColumns
				// picks the column and the remainder picks the row.
				float xPosition = firstCellOffset + cellWidth * (cellIndex / numberOfColumns);
				float yPosition = (cellIndex % numberOfColumns) * cellHeight * -1.0f;
				prefab.transform.localPosition = new Vector3(xPosition, yPosition, prefab.transform.localPosition.z);
			}
			
			//the prefab MUST have an widget on it otherwise the scrollpanel will not be able to find it's bounds.
			//if there isn't a widget on there then we will automatically add a fake one
			UIWidget widget = prefab.GetComponent<UIWidget>();
			if (null == widget)
			{
				widget = prefab.AddComponent<EmptyWidget>();
				widget.depth = 0;
			}
			
			DynamicTableCell dynamicTableCell = prefab.GetComponent<DynamicTableCell>();
			// Ring-buffer slot: with maxCellCount 20 and firstCellIndex 30, index 35 goes to slot
			// 15. OnLocationChanged, DeselectCells and OnAllCellsLoaded all rely on this mapping.
			int dataSourceIndex = cellIndex % maxCellCount;
			cells[dataSourceIndex] = dynamicTableCell;
			dynamicTableCell.dataIndex = cellIndex;
			dynamicTableCell.parentTableView = this;
			SetupCellFromDataSource(dynamicTableCell);
			//mark whether the cell is selected or not
			
			RegisterCellEvents(dynamicTableCell);
			
			cellsLoadedCount++;
			// The last arrival finishes the load; until then the view stays in its initializing
			// state.
			if (cellsLoadedCount == maxCellCount)
			{
				OnAllCellsLoaded();
			}
		}
		
		private void InitializeScrollView()
		{
			BoxCollider tableViewCollider = gameObject.GetComponent<BoxCollider>();
			AssertTrue(tableViewCollider != null, "tableViewCollider was null", "DynamicTable");
			
			// Axis 0 is x and 1 is y. Scrolling stays locked when the content is shorter than the
			// table's BoxCollider on that axis: 4 rows of 100 against a 600 collider stay fixed.
			int axis = orientation == DynamicTableOrientation.Horizontal ? 0 : 1;
			int maxCellsAlongPrimaryDimension = GetMaxCellsAlongPrimaryDimension();
			if (dataSource.GetCellDimensions()[axis] * maxCellsAlongPrimaryDimension < tableViewCollider.size[axis])
			{
				scrollView.customMovement = new Vector2(0,0);
				scrollView.movement = UIScrollView.Movement.Custom;
			}
			else
			{
				if (orientation == DynamicTableOrientation.Horizontal)
				{
					scrollView.movement = UIScrollView.Movement.Horizontal;
				}
				else
				{
					scrollView.movement = UIScrollView.Movement.Vertical;
				}
			}
		}
		
		private void OnAllCellsLoaded()
		{
			AssertTrue(dataSource != null, "this.dataSource was null", "DynamicTable");
			
			EnableLoadingSpinner(false);
			
			InitializeScrollView();
			
			AssertTrue(boundsCell != null, "boundsCell was null", "DynamicTable");
			
			boundsCell.depth = BoundsCellDepth; //boundsCell needs to be below any and all cells
			
			if (dataSource.CanPreSelect() && dataSource.GetPreSelectedIndices() != null)
			{
				//have the DynamicTableView automatically select certain cells
				AssertTrue(cells != null, "this.cells was null", "DynamicTable");
				
				DynamicTableCell cell = null;
				
				foreach (int index in dataSource.GetPreSelectedIndices())
				{
					// Preselected indices are moved into cellsSelected even when they lie outside
					// the pooled window.
					cellsDeselected.Remove(index);
					cellsSelected.Add(index);
					
					// Indices outside the loaded window are still recorded in the selection sets,
					// but no cell shows them.
					if (index < firstCellIndex || index >= firstCellIndex + cells.Count)
					{
						//should never happen.  Maintains backwards compatability of silently failing the selection
						continue;
					}
					
					// Reached only for indices inside the window, so cells.Count is positive here;
					// with an empty pool every index fails the window test above.
					cell = cells[index % cells.Count];
					DynamicTableCellSelection cellSelection = cell.GetComponent<DynamicTableCellSelection>();
					
					if (cellSelection != null && cellSelection.isSelected == false)
					{
						// Cell events are detached around the change so that, should the setter
						// raise cellSelected, HandleCellSelected does not apply its single-select
						// or limit logic to a programmatic preselection.
						UnregisterCellEvents(cell);
						cellSelection.isSelected = true;
						RegisterCellEvents(cell);
					}
				}
			}
			
			// Loading ends here; the following OnLocationChanged is the first that can shift the
			// window.
			isInitializing = false;
			
			OnLocationChanged();
			
			if (onTableInitialized != null)
			{
				onTableInitialized(this);
			}
			
			CheckForVisibleCellChange();
			// Reports both full sets once loading completes, including to the data source's
			// handlers hooked in RegisterTableEvents.
			FireSelectionEvents(true, true);
		}
		
		public void OnDrag(Vector2 delta)
		{
			// Drag and scroll deltas are ignored; every input path re-reads the panel's clip
			// offset in OnLocationChanged.
			Log.instance.Channel(LogChannel, "OnDrag");
			OnLocationChanged();
		}
		
		public void OnCellDrag(DynamicTableCell cell)
		{
			Log.instance.Channel(LogChannel, "OnCellDrag for Cell={0}", cell.dataIndex);
			OnLocationChanged();
		}
		
		public void OnScroll(float delta)
		{
			Log.instance.Channel(LogChannel, "OnScroll");
			OnLocationChanged();
		}
		
		public void OnCellScroll(DynamicTableCell cell)
		{
			Log.instance.Channel(LogChannel, "OnCellScroll for Cell={0}", cell.dataIndex);
			OnLocationChanged();
		}
		
		public void OnDragFinished()
		{
			Log.instance.Channel(LogChannel, "OnDragFinished");
			OnLocationChanged();
		}
		
		private int GetStartingCellLoadIndex()
		{
			//seed the cell loading with the starting index as given by the datasource
			if (maxCellCount == 0)
			{
				return 0;
			}
			
			int startingIndex = dataSource.GetStartingIndex();
			// Keeps the pool from running past the end: 50 data cells, a pool of 20 and starting
			// index 45 start loading at 30.
			return Mathf.Clamp(startingIndex, 0, dataSource.GetCellCount() - maxCellCount); 
		}
		
		protected int GetTopCellIndex(int index)
		{
			// don't do work if there is nothing to do.
			if (index == 0 && dataSource.GetCellCount() == 0)
			{
				return 0;
			}

			if (index < 0 || index >= dataSource.GetCellCount())
			{
				Log.instance.Warning("The destinationIndex is out of range, index={0}, count={1}", index, dataSource.GetCellCount());
				return 0;
			}
			
			int cellCount = dataSource.GetCellCount();
			int topCellIndex = index;
			
			// Example with one column: 50 cells and 6 viewable. Index 48 lies past 50 - 6, so the
			// top becomes 44 and the last cells fill the view, while index 10 stays 10.
			int maxViewableCells = GetViewableCellCount();
			
			//if the requested index lands within the first n cells, just put the first cell at the top
			if (index < maxViewableCells && maxViewableCells >= cellCount)
			{
				topCellIndex = 0;
			}
			//if the requested index lands within the last n cells, just put the last cell at the bottom
			else if (index > cellCount - maxViewableCells)
			{
				topCellIndex = Mathf.Max(0, cellCount - maxViewableCells);
			}
			
			return topCellIndex;
		}
		
		protected int GetViewableCellCount()
		{
			Vector2 cellDimensions = dataSource.GetCellDimensions();
			
			// Non-positive cell sizes return 0 after logging. System.Math.Round rounds midpoints
			// to even, so 550 / 100 = 5.5 gives 6 while 450 / 100 = 4.5 gives 4.
			if (cellDimensions.x <= 0 || cellDimensions.y <= 0)
			{
				Log.instance.Error("DynamicTableView: GetViewableCellCount called with invalid cell dimensions");
				return 0;
			}
			
			int maxViewableCells;
			if (orientation == DynamicTableOrientation.Vertical)
			{
				maxViewableCells = (int)System.Math.Round(scrollViewPanel.GetViewSize().y / cellDimensions.y);
			}
			else
			{
				maxViewableCells = (int)System.Math.Round(scrollViewPanel.GetViewSize().x / cellDimensions.x);
			}
			
			return maxViewableCells;
		}
		
		protected void OnScrollViewFinishedMovement(OnTableViewFinishedScrollingCallback onFinishScrollingCallback)
		{
			// Updates the window first, so cells for the new position are bound before the
			// caller's callback runs.
			OnLocationChanged();
			
			// let whoever called GotoIndex know that we are done scrolling
			if (onFinishScrollingCallback != null)
			{
				onFinishScrollingCallback();
			}
		}
		
		protected void OnLocationChanged()
		{
			// Returns early while loading, when the scroll view or data source is missing, before
			// every pooled cell has arrived, or when the cell size along the scroll axis is below
			// 1.
			if (isInitializing == true)
			{
				return;
			}
			
			if (scrollView == null)
			{
				Log.instance.Warning("Cannot update Dynamic Table View because Scroll View is null!");
				return;
			}
			
			if (dataSource == null)
			{
				Log.instance.Warning("Cannot update Dynamic Table View because Data Source is null!");
				return;
			}
			
			if (cellsLoadedCount != maxCellCount)
			{
				return;
			}
			
			Vector2 cellDimensions = dataSource.GetCellDimensions();
			
			if (orientation == DynamicTableOrientation.Vertical && cellDimensions.y < 1.0f)
			{
				Log.instance.Warning("Cannot scroll with Data Source cell dimension y={0}", cellDimensions.y);
				return;
			}
			
			if (orientation == DynamicTableOrientation.Horizontal && cellDimensions.x < 1.0f)
			{
				Log.instance.Warning("Cannot scroll with Data Source cell dimension x={0}", cellDimensions.x);
				return;
			}
			
			int newFirstCellIndex = firstCellIndex;
			
			float currentOffset;
			float viewBounds;
			float cellSize;
			
			if (orientation == DynamicTableOrientation.Vertical)
			{
				// The y offset is negated because rows are laid out at decreasing y, so in both
				// orientations currentOffset grows as the view moves further into the data.
				currentOffset = -scrollViewPanel.clipOffset.y;
				viewBounds = scrollViewPanel.GetViewSize().y * 0.5f;
				cellSize = cellDimensions.y;
			}
			else
			{
				currentOffset = scrollViewPanel.clipOffset.x;
				viewBounds = scrollViewPanel.GetViewSize().x * 0.5f;
				cellSize = cellDimensions.x;
			}
			
			// Example: a 600-long view with cellBufferRatio 2 gives viewBounds 300 and a half band
			// of 150. With 100-long cells, one column and firstCellIndex 0, the window stays put
			// while currentOffset is between 150 and 450.
			float cellBufferWidthHalf = (cellBufferRatio - 1.0f) * 0.5f * viewBounds;
			float cellPositionInBuffer = firstCellIndex / numberOfColumns * cellSize;
			
			bool currentIndexEncroachesBufferFromLeft = currentOffset < cellPositionInBuffer + viewBounds - cellBufferWidthHalf;
			bool currentIndexEncroachesBufferFromRight = currentOffset > cellPositionInBuffer + viewBounds + cellBufferWidthHalf;
			bool canBufferMoveUp = firstCellIndex != 0;
			// Shifting is only possible when the window is not already at the start, or at the
			// end, of the data.
			bool canBufferMoveDown = firstCellIndex < dataSource.GetCellCount() - cells.Count;
			
			if ((currentIndexEncroachesBufferFromRight && canBufferMoveDown) || (currentIndexEncroachesBufferFromLeft && canBufferMoveUp))
			{
				// The new first index is the offset less one band and half a view, counted in
				// whole rows and multiplied by numberOfColumns. At offset 700 in the example above
				// this is (700 - 450) / 100 = 2.5, truncated to row 2 and so index 2, then clamped
				// to the valid window starts.
				newFirstCellIndex = (int)((currentOffset - cellBufferWidthHalf - viewBounds) / cellSize) * numberOfColumns;				
				newFirstCellIndex = Mathf.Clamp(newFirstCellIndex, 0, dataSource.GetCellCount() - cells.Count);
				Log.instance.Channel(LogChannel, "Current index is out of buffer zone, moving firstCellIndex from={0} to={1}", firstCellIndex, newFirstCellIndex);
			}
			
			bool selectionChanged = false;
			
			// Moving forward, each step takes the cell holding firstCellIndex, rebinds it to
			// firstCellIndex + cells.Count and moves it one pool length (cells.Count /
			// numberOfColumns rows) further along. Because the pool is a multiple of
			// numberOfColumns, the cell keeps its column. With a 12-cell pool and 100-long cells,
			// data 0 and 1 become 12 and 13 and move down 1200.
			while (firstCellIndex < newFirstCellIndex)
			{
				int existingCellIndex = firstCellIndex % cells.Count;
				int newCellIndex = firstCellIndex + cells.Count;
				Log.instance.Channel(LogChannel, "Moving Cell #{0} Down from Position {1} to Position {2}", existingCellIndex, firstCellIndex, newCellIndex);
				DynamicTableCell dynamicTableCell = cells[existingCellIndex];
				dynamicTableCell.dataIndex = newCellIndex;
				selectionChanged |= SetupCellFromDataSource(dynamicTableCell);
				
				Vector3 localPosition = dynamicTableCell.gameObject.transform.localPosition;
				if (orientation == DynamicTableOrientation.Vertical)
				{
					dynamicTableCell.gameObject.transform.localPosition = new Vector3(localPosition.x, localPosition.y - (((cells.Count / numberOfColumns)) * cellSize), localPosition.z);
				}
				else
				{
					dynamicTableCell.gameObject.transform.localPosition =  new Vector3(localPosition.x + ((cells.Count / numberOfColumns) * cellSize), localPosition.y, localPosition.z);
				}
				
				firstCellIndex++;
			}

			// Moving back mirrors this: the cell for firstCellIndex + cells.Count - 1, in slot
			// (firstCellIndex - 1) % cells.Count, is rebound to firstCellIndex - 1 and moved one
			// pool length back.
			while (firstCellIndex > newFirstCellIndex)
			{
				int existingCellIndex = (firstCellIndex - 1) % cells.Count;
				int newCellIndex = firstCellIndex - 1;
				Log.instance.Channel(LogChannel, "Moving Cell #{0} Up from Position {1} to Position {2}", existingCellIndex, newCellIndex + cells.Count, newCellIndex);
				DynamicTableCell dynamicTableCell = cells[existingCellIndex];
				dynamicTableCell.dataIndex = newCellIndex;
				selectionChanged |= SetupCellFromDataSource(dynamicTableCell);
				
				Vector3 localPosition = dynamicTableCell.gameObject.transform.localPosition;
				
				if (orientation == DynamicTableOrientation.Vertical)
				{
					dynamicTableCell.gameObject.transform.localPosition =  new Vector3(localPosition.x, localPosition.y + (((cells.Count / numberOfColumns)) * cellSize), localPosition.z);
				}
				else
				{
					dynamicTableCell.gameObject.transform.localPosition = new Vector3(localPosition.x - ((cells.Count / numberOfColumns) * cellSize), localPosition.y, localPosition.z);
				}
				
				firstCellIndex--;
			}
			
			CheckForVisibleCellChange();
			
			// Selection events fire once after all moves, and only when rebinding changed the sets
			// to match the data source.
			if (selectionChanged)
			{
				FireSelectionEvents(true, true);
			}
		}
		
		private void CheckForVisibleCellChange()
		{
			Vector2 cellDimensions = dataSource.GetCellDimensions();
			float currentOffset;
			float viewBounds;
			float cellSize;

			if (orientation == DynamicTableOrientation.Vertical)
			{
				currentOffset = -scrollViewPanel.clipOffset.y;
				viewBounds = scrollViewPanel.GetViewSize().y * 0.5f;
				cellSize = cellDimensions.y;
			}
			else
			{
				currentOffset = scrollViewPanel.clipOffset.x;
				viewBounds = scrollViewPanel.GetViewSize().x * 0.5f;
				cellSize = cellDimensions.x;
			}
			
			// Make sure we don't return negative first visible cell index nor last visible cell index bigger than maximum cell index.
			float firstRowIndex = (currentOffset) / cellSize;
			int first = System.Math.Max(0, Mathf.RoundToInt(firstRowIndex) * numberOfColumns);
			first = System.Math.Min(first, firstCellIndex+cells.Count-1);

			// Example: offset 230, 100-long cells, a 600-long view and one column give first =
			// round(2.3) = 2 and last = round(8.3) * 1 - 1 = 7, both then clamped to the pooled
			// window.
			float lastRowIndex = (currentOffset + (2 * viewBounds)) / cellSize;
			int last = System.Math.Max(0, Mathf.RoundToInt(lastRowIndex));
			last = last * numberOfColumns - 1;
			last = System.Math.Min(last, firstCellIndex+cells.Count-1);

			// The event fires only when either bound differs from the cached pair.
			if ((firstVisibleCellIndex != first) || (lastVisibleCellIndex != last))
			{
				firstVisibleCellIndex = first;
				lastVisibleCellIndex = last;
				
				if (VisibleCellIndexesChanged != null)
				{
					VisibleCellIndexesChanged(firstVisibleCellIndex, lastVisibleCellIndex);
				}
			}
		}
		
		public int GetFirstViewableCellIndex()
		{
			// Cached by CheckForVisibleCellChange; -1 until a range has been computed.
			return firstVisibleCellIndex;
		}
		
		public int GetLastViewableCellIndex()
		{
			return lastVisibleCellIndex;
		}

		public void SetAllCellsSelected(bool selected)
		{
			AssertTrue (null != dataSource, "this.dataSource was null", "DynamicTable");
			if(null == cells)
			{
				return;
			}
			
			// Sets the visual state of each pooled cell, then puts every data index, loaded or
			// not, into the matching set and reports both sets.
			foreach (DynamicTableCell cell in cells)
			{
				DynamicTableCellSelection cellSelection = cell.GetComponent<DynamicTableCellSelection>();
				if (null == cellSelection)
				{
					continue;
				}
				
				cellSelection.isSelected = selected;
			}
			
			int cellCount = dataSource.GetCellCount();
			
			if (selected)
			{
				areAllCellsSelected = true;
				cellsDeselected.Clear();
				
				for (int i = 0; i < cellCount; i++)
				{
					cellsSelected.Add(i);
				}
			}
			else
			{
				areAllCellsSelected = false;
				cellsSelected.Clear();
				
				for (int i = 0; i < cellCount; i++)
				{
					cellsDeselected.Add(i);
				}
			}
			
			FireSelectionEvents(true, true);
		}
		
		protected void RegisterCellEvents(DynamicTableCell cell)
		{
			if (null == cell)
			{
				return;
			}
			DynamicTableCellSelection cellSelection = cell.GetComponent<DynamicTableCellSelection>();
			if (null != cellSelection)
			{
				// One handler serves both selection and deselection and reads the new state from
				// DynamicTableCellSelection.isSelected; drag and scroll on a cell are forwarded
				// into the window update.
				cellSelection.cellSelected += HandleCellSelected;
				cellSelection.cellDeselected += HandleCellSelected;
				
				cellSelection.cellDrag += OnCellDrag;
				cellSelection.cellScroll += OnCellScroll;
			}
		}
		
		private void UnregisterCellEvents(DynamicTableCell cell)
		{
			if (null == cell)
			{
				return;
			}
			DynamicTableCellSelection cellSelection = cell.GetComponent<DynamicTableCellSelection>();
			if (null != cellSelection)
			{
				cellSelection.cellSelected -= HandleCellSelected;
				cellSelection.cellDeselected -= HandleCellSelected;
				
				cellSelection.cellDrag -= OnCellDrag;
				cellSelection.cellScroll -= OnCellScroll;
			}
		}
		
		private void HandleCellSelected(DynamicTableCell cell)
		{
			AssertTrue (null != dataSource, "this.dataSource was null", "DynamicTable");
			if (null == cell)
			{
				return;
			}
			
			int index = cell.dataIndex;
			
			if (0 > index || dataSource.GetCellCount() <= index)
			{
				return;
			}
			
			if(0 >= index)
			{
				index = cells.IndexOf(cell);
			}
			
			DynamicTableCellSelection cellSelection = cell.GetComponent<DynamicTableCellSelection>();
			if (null == cellSelection)
			{
				return;
			}
			
			bool didSelectChange = false;
			bool didDeselectChange = false;
			
			// In single-select mode, selecting a cell visually clears every other selected pooled
			// cell and empties both sets, so afterwards cellsSelected holds only this index and
			// cellsDeselected is empty.
			if (!allowMultiSelect && cellSelection.isSelected)
			{
				//logic to force single element selection handled here as opposed to the datasource
				DeselectCells();
				
				cellsSelected.Clear();
				cellsDeselected.Clear();
				
				UnregisterCellEvents(cell);
				cellSelection.isSelected = true;
				RegisterCellEvents(cell);
				
				didSelectChange = true;
				didDeselectChange = true;
			}
			
			// The limit counts the set before this index is added. With maxCellsSelectable 3 and
			// {1, 4, 7} selected, selecting 9 is reverted on the cell, onMaxCellsSelected gets the
			// unchanged set and no other event fires; a limit of 0 disables the check.
			if (allowMultiSelect && cellSelection.isSelected && 0 < maxCellsSelectable && cellsSelected.Count >= maxCellsSelectable)
			{
				cellSelection.isSelected = false;
				if (null != onMaxCellsSelected)
				{
					onMaxCellsSelected(cellsSelected);
				}
				return;
			}
			
			if (cellSelection.isSelected)
			{
				didDeselectChange |= cellsDeselected.Remove(index);
				didSelectChange |= cellsSelected.Add(index);
			}
			else
			{
				didSelectChange |= cellsSelected.Remove(index);
				didDeselectChange |= cellsDeselected.Add(index);
				
				// Deselecting any cell ends the select-all state, and OnPress(false) is broadcast
				// under selectAllButtonAnchor, so receivers there handle it as a release.
				if (areAllCellsSelected)
				{
					areAllCellsSelected = false;
					
					selectAllButtonAnchor.BroadcastMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				}
			}
			
			FireSelectionEvents(didSelectChange, didDeselectChange);
		}
		
		private void DeselectCells()
		{
			foreach (var index in cellsSelected)
			{
				//don't attempt to deselect cells that are out of the bounds of the data
				if (0 > index || dataSource.GetCellCount() <= index)
				{
					continue;
				}
				
				// Uses the ring-buffer slot for each selected index; events are detached around
				// the change, as in OnAllCellsLoaded.
				int dataSourceIndex = index % cells.Count;
				
				DynamicTableCell cell = cells[dataSourceIndex];
				DynamicTableCellSelection cellSelection = cell.GetComponent<DynamicTableCellSelection>();
				
				if (null == cellSelection)
				{
					continue;
				}
				
				UnregisterCellEvents(cell);
				cellSelection.isSelected = false;
				RegisterCellEvents(cell);
			}
		}
		
		private void FireSelectionEvents(bool changeSelect, bool changeDeselect)
		{
			// Handlers receive the view's own set instances, not copies, so they also see later
			// changes.
			if (changeSelect && null != onCellsSelected)
			{
				onCellsSelected(cellsSelected);
			}
			
			if (changeDeselect && null != onCellsDeselected)
			{
				onCellsDeselected(cellsDeselected);
			}
		}
		
		private void RegisterTableEvents(DynamicTableDataSource dataSource)
		{
			if (null == dataSource)
			{
				return;
			}
			
			// Hooks the data source's handlers onto the view's selection events;
			// UnregisterTableEvents removes the same three, and removing a handler that is absent
			// does nothing.
			onCellsSelected += dataSource.HandleCellsSelected;
			onCellsDeselected += dataSource.HandleCellsDeselected;
			onMaxCellsSelected += dataSource.HandleMaxCellsSelected;
		}
		
		private void UnregisterTableEvents(DynamicTableDataSource dataSource)
		{
			if (null == dataSource)
			{
				return;
			}
			
			onCellsSelected -= dataSource.HandleCellsSelected;
			onCellsDeselected -= dataSource.HandleCellsDeselected;
			onMaxCellsSelected -= dataSource.HandleMaxCellsSelected;
		}
		
		private void UnregisterDataSourceEvents()
		{
			// Removes the view's handlers from the data source's dataSourceInitialized and
			// dataSourceRefreshed events; unsubscribing a handler that is not present does
			// nothing, so this may run on any path.
			if (null == dataSource)
			{
				return;
			}
			
			//stop updates on the old data source before we get a new one
			dataSource.dataSourceInitialized -= SetDataSource;
			dataSource.dataSourceRefreshed -= RefreshDataSource;
		}
		
		public void SelectAllButtonPressed()
		{
			//If the table does not have the select all badge just eat the message
			if (!enableSelectAll)
			{
				return;
			}
			
			// Toggles between selecting and deselecting every index; ignored when the data source
			// disallows select-all.
			areAllCellsSelected = !areAllCellsSelected;
			SetAllCellsSelected(areAllCellsSelected);
		}
		
		private void EnableLoadingSpinner(bool enable)
		{
			// With a spinner assigned, the panel is disabled while the spinner shows, hiding the
			// cells during loading; without one, the panel is left alone.
			if (null != loadingSpinner)
			{
				loadingSpinner.SetActive(enable);
				
				if (scrollView != null)
				{
					scrollViewPanel.enabled = !enable;
				}
			}
		}
	}
}
