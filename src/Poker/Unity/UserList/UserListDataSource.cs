using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.Unity.UserList
{
	/// <summary>
	/// Table data source for users keyed by zid. userZids gives display order and indices, and
	/// usersByZid gives the data; both must always hold the same zids.
	/// </summary>
	public class UserListDataSource : DynamicTableDataSource
	{
		// User Keys
		public const string ZidKey = "zid";
		public const string PortraitUrlKey = "portrait_url";
		public const string NameKey = "name";
		
		[SerializeField]
		private UIScrollView uiScrollView;
		
		[SerializeField]
		private float topCellPositionNudge;

		[SerializeField]
		private Vector2 cellDimensions = Vector2.zero;
		
		[SerializeField]
		private string cellPrefabName = "UserListCell";
		
		[SerializeField]
		private float cellBufferRatio = 4f;
		
		[SerializeField]
		private int numRows = 1;
		
		[SerializeField]
		private int numColumns = 1;
		
		// User data ordered so we can display indices.
		private List<string> userZids;
		/// <summary>
		/// Every add and remove must touch both this and userZids, or indices and data fall out of
		/// step.
		/// </summary>
		private Dictionary<string, CheckableDictionary> usersByZid;
		/// <summary>
		/// Snapshot of the users before the current name filter, used to restore everyone before
		/// the next search.
		/// </summary>
		private List<CheckableDictionary> preFilterUsers;
		
		// Users that are pre-selected.
		private List<string> preSelectedUserZids = new List<string>();
		
		// User zids we have "selected".
		private HashSet<string> userZidSelections = new HashSet<string>();
		
		/// <summary>
		/// Selection Events
		/// </summary>
		public event UserSelectionEvent usersSelected;
		/// <summary>
		/// Passes only the zids from the rejected attempt, while usersSelected passes the whole
		/// selection set.
		/// </summary>
		public event UserSelectionEvent maxUsersSelected;

		/// <summary>
		/// Setup.
		/// </summary>
		public void Awake()
		{
			userZids = new List<string>();
			usersByZid = new Dictionary<string, CheckableDictionary>();
		}
		
		public event DataSourceInitializedHandler usersAddedToDataSource;

		/// <summary>
		/// Initialize.
		/// </summary>
		/// <param name="users">Users.</param>
		public void Init(List<CheckableDictionary> users)
		{
			// No refresh here; the added event goes first so listeners such as
			// UserListIsMobileUserStaticFilter can prune users before the initialized event
			// announces the data.
			this.AddUsers(users, false);
			// Notify that users have been added to data source. Listeners are not notified of the RefreshEvent
			this.FireUsersAddedEvent();
			// Notify that the data source has been initialized.
			this.FireInitializedEvent();
		}
		
		/// <summary>
		/// Determines whether this instance is initialized.
		/// </summary>
		/// <returns><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</returns>
		public override bool IsInitialized()
		{
			// True as soon as Awake has run, even before Init has supplied any users.
			return null != usersByZid && null != userZids;
		}

		/// <summary>
		/// Fires the users added event.
		/// </summary>
		protected void FireUsersAddedEvent()
		{
			if (null != this.usersAddedToDataSource)
				this.usersAddedToDataSource(this);
		}

		/// <summary>
		/// Determines whether this instance has the specified user.
		/// </summary>
		/// <returns><c>true</c> if this instance has the user; otherwise, <c>false</c>.</returns>
		/// <param name="zId">Z identifier.</param>
		private bool UserExists(string zId)
		{
			if (string.IsNullOrEmpty(zId))
			{
				return false;
			}

			return usersByZid.ContainsKey(zId);
		}

		/// <summary>
		/// Adds zids for pre-selection.
		/// </summary>
		/// <param name="zids"></param>
		public void AddPreSelection(List<string> zids)
		{
			if (null == zids)
			{
				return;
			}
			
			if (null == preSelectedUserZids)
			{
				preSelectedUserZids = new List<string>();
			}
			
			// Duplicates are harmless because the list is only checked with Contains.
			preSelectedUserZids.AddRange(zids);
		}
		
		/// <summary>
		/// Adds the users.
		/// </summary>
		/// <param name="users">Users.</param>
		private void AddUsers(List<CheckableDictionary> users, bool notifyRefresh)
		{
			if (null == users)
			{
				return;
			}

			foreach (CheckableDictionary entryData in users)
			{
				// Each user is a dictionary with a zid key.
				var zid = entryData.GetString(UserListDataSource.ZidKey, string.Empty);
				// Entries with a missing or empty zid are skipped silently. On a duplicate zid the
				// first entry wins.
				if (string.IsNullOrEmpty(zid))
				{
					continue;
				}

				// Check if the user already exists.
				if (this.UserExists(zid))
				{
					continue;
				}

				userZids.Add(zid);
				usersByZid.Add(zid, entryData);
			}

			if (notifyRefresh)
			{
				this.FireRefreshEvent();
			}
		}

		/// <summary>
		/// Removes the specified user.
		/// </summary>
		/// <param name="zid">Zid.</param>
		public void RemoveUser(string zid)
		{
			if (UserExists(zid))
			{
				// Fires no refresh; callers that batch removals fire one refresh at the end.
				userZids.Remove(zid);
				usersByZid.Remove(zid);
			}
		}

		/// <summary>
		/// Removes users at the specified zids.
		/// </summary>
		/// <param name="zids">Zids.</param>
		public void RemoveUsers(HashSet<string> zids)
		{
			if (null == zids)
			{
				return;
			}
			
			foreach (var zid in zids)
			{
				this.RemoveUser(zid);
			}
			
			// Notify the listeners that we've refreshed.
			this.FireRefreshEvent();
		}

		/// <summary>
		/// Removes all the users except the ones whose zids are specified here.
		/// </summary>
		/// <returns>The number of users removed.</returns>
		/// <param name="zids">Zids.</param>
		public int RemoveAllUsersExcept(HashSet<string> zids)
		{
			if (null == zids)
			{
				return 0;
			}

			int numUsersRemoved = 0;
			var allUserZids = usersByZid.Keys;
			// Copy the keys first, because removing from a Dictionary while enumerating its Keys
			// throws InvalidOperationException.
			HashSet<string> allUserZidCopy = new HashSet<string>(allUserZids);
			foreach (var zid in allUserZidCopy)
			{
				if (!zids.Contains(zid))
				{
					userZids.Remove(zid);
					usersByZid.Remove(zid);
					numUsersRemoved++;
				}
			}

			if (0 < numUsersRemoved)
			{
				// Notify the listeners that we've refreshed.
				FireRefreshEvent();
			}

			return numUsersRemoved;
		}
		
		/// <summary>
		/// Gets the zid for a specified index.
		/// </summary>
		/// <returns>The zid for index.</returns>
		/// <param name="index">Index.</param>
		public string GetZidForIndex(int index)
		{
			// No bounds check here, unlike GetTableCellDataAtIndex; an index outside 0..Count-1
			// throws ArgumentOutOfRangeException.
			return userZids[index];
		}
		
		/// <summary>
		/// Gets the table cell data at the given index.  Overridden from DynamicTableDataSource.
		/// </summary>
		/// <returns>The cell data, or null if the index could not be read.</returns>
		/// <param name="index">Index.</param>
		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			if (null == userZids ||
			    (index < 0  || index >= userZids.Count))
			{
				return null;
			}
			
			string zid = userZids[index];
			CheckableDictionary userDictionary;
			if (!usersByZid.TryGetValue(zid, out userDictionary) || userDictionary == null)
			{
				Singleton<Log>.instance.Warning("UserListDataSource failed to find valid user dict for index={0}", index);
				return null;
			}
			
			var dictionary = userDictionary.rawData;
			
			// Is the user selected?
			bool isSelected = userZidSelections.Contains(zid);
			// The selection flag is written on every read, so a rebuilt cell always shows the
			// current selection state.
			dictionary[UserListDataSource.SelectedCellKey] = isSelected;
			
			return new CheckableDictionary(dictionary);
		}

		/// <summary>
		/// Gets the number of table cells available in the data source.  Overridden FROM DynamicTableDataSource.
		/// </summary>
		/// <returns>The cell count.</returns>
		public override int GetCellCount()
		{
			if (null != userZids)
			{
				return userZids.Count;
			}
			return 0;
		}
		
		/// <summary>
		/// Gets the max cells selectable.
		/// </summary>
		/// <returns>The max cells selectable.</returns>
		public override int GetMaxCellsSelectable()
		{
			// Return 0 by default.
			return 0;
		}
		
		/// <summary>
		/// Gets whether the cells are selectable.  Overridden from DynamicTableDataSource.
		/// </summary>
		/// <returns><c>true</c> if this instance can select cells; otherwise, <c>false</c>.</returns>
		public override bool CanPreSelect()
		{
			return true;
		}
		
		/// <summary>
		/// Gets if the datasource allows cells to be multi selected.
		/// </summary>
		/// <returns><c>true</c>, can select, <c>false</c> otherwise.</returns>
		public override bool CanMultiSelect()
		{
			return true;
		}
		
		/// <summary>
		/// Determines whether this instance can select all.
		/// </summary>
		/// <returns><c>true</c> if this instance can select all; otherwise, <c>false</c>.</returns>
		public override bool CanSelectAll()
		{
			return true;
		}
		
		/// <summary>
		/// Gets the cell dimensions in pixels.
		/// </summary>
		/// <returns>The cell dimensions.</returns>
		public override Vector2 GetCellDimensions()
		{
			return cellDimensions;
		}

		/// <summary>
		/// Gets the table dimension.
		/// </summary>
		/// <returns>The table dimension.</returns>
		/// <param name="orientation">Orientation.</param>
		public override int GetTableDimension(DynamicTableOrientation orientation)
		{
			// Rounds the raw value up. For example, a raw dimension of 1 gives 1 and 2.3 gives 3.
			return Mathf.CeilToInt(GetRawTableDimension(orientation));
		}
		
		public float GetRawTableDimension(DynamicTableOrientation orientation)
		{
			float dim;
			switch(orientation)
			{
			case DynamicTableOrientation.Horizontal:
				dim = numRows;
				break;
			case DynamicTableOrientation.Vertical:
				dim = numColumns;
				break;
			default:
				dim = base.GetTableDimension(orientation);
				break;
			}
			
			// Zero or negative inspector values are clamped to 1, so the table always has at least
			// one row or column.
			return dim < 1 ? 1 : dim;
		}

		/// <summary>
		/// Gets the name of the cell prefab.
		/// </summary>
		/// <returns>The cell prefab name.</returns>
		public override string GetCellPrefabName()
		{
			return cellPrefabName;
		}
		
		/// <summary>
		/// Gets the scroll view.  Overridden from DynamicTableDataSource.
		/// </summary>
		/// <returns>The Scrollview.</returns>
		public override UIScrollView GetScrollView()
		{
			return uiScrollView;
		}

		/// <summary>
		/// Gets the cell buffer ratio.  Overridden from DynamicTableDataSource.  
		/// </summary>
		/// <returns>The cell buffer ratio.</returns>
		public override float GetCellBufferRatio()
		{
			return cellBufferRatio;
		}
		
		/// <summary>
		/// Gets the first cell position nudge.  Overridden from DynamicTableDataSource.  
		/// </summary>
		/// <returns>The first cell position nudge.</returns>
		public override float GetFirstCellPositionNudge()
		{
			return topCellPositionNudge;
		}
		
		/// <summary>
		/// Gets the user zids at indices.
		/// </summary>
		/// <returns>The user zids at indices.</returns>
		/// <param name="cellIndices">Cell indices.</param>
		private HashSet<string> GetUserZidsAtIndices(HashSet<int> cellIndices)
		{
			HashSet<string> zids = new HashSet<string>();
			
			// A null set gives an empty result, so the select and deselect handlers still notify
			// listeners.
			if (null == cellIndices)
			{
				return zids;
			}
			
			// Iterate the indices.
			foreach (int cellIndex in cellIndices)
			{
				// Get the zid for the given index.
				if (null == userZids ||
				    cellIndex < 0 ||
				    cellIndex >= userZids.Count)
				{
					continue;
				}
				
				string zid = userZids[cellIndex];
				if (string.IsNullOrEmpty(zid))
				{
					continue;
				}
				
				// Add zid to selected list.
				zids.Add(zid);
			}
			
			return zids;
		}

		/// <summary>
		/// Gets the preselected indices.
		/// </summary>
		/// <returns>The preselected indices.</returns>
		public override HashSet<int> GetPreSelectedIndices()
		{
			HashSet<int> preSelectedIndices = new HashSet<int>();
			
			// Check to see if data source has a list of pre-selected user zids.
			if (null != preSelectedUserZids &&
			    null != userZids &&
			    preSelectedUserZids.Count > 0)
			{
				// Iterate through the zids.
				for (int i = 0, count = userZids.Count; i < count; i++)
				{
					// List.Contains runs once per user, so the cost grows with users times
					// pre-selected zids.
					if (preSelectedUserZids.Contains(userZids[i]))
					{
						preSelectedIndices.Add(i);
					}
				}
			}
			return preSelectedIndices;
		}

		/// <summary>
		/// Gets the selected indices.
		/// </summary>
		/// <returns>The selected indices.</returns>
		public override HashSet<int> GetSelectedIndices()
		{
			HashSet<int> selectedIndices = new HashSet<int>();

			// Check to see if data source has a list of selected user zids.
			for (int i = 0, count = userZids.Count; i < count; i++)
			{
				bool isSelected = userZidSelections.Contains(userZids[i]);
				if (isSelected)
				{
					selectedIndices.Add(i);
				}
			}
			return selectedIndices;
		}
		
		/// <summary>
		/// Handles when cells are selected.
		/// </summary>
		/// <param name="cellIndices">Cell indices.</param>
		public override void HandleCellsSelected(HashSet<int> cellIndices)
		{
			// Get the zids for the selected items.
			HashSet<string> zids = GetUserZidsAtIndices(cellIndices);
			
			// Add zids to selections.
			foreach (string zid in zids)
			{
				userZidSelections.Add(zid);
			}
			
			// Notify listeners of change in selections.
			NotifySelectionsChanged();
		}
		
		/// <summary>
		/// Notifies the selections changed.
		/// </summary>
		private void NotifySelectionsChanged()
		{
			if (null != usersSelected)
			{
				// Passes the live set, so a listener that keeps the reference sees later changes.
				usersSelected(userZidSelections);
			}
		}

		/// <summary>
		/// Handles when cells are deselected.
		/// </summary>
		/// <param name="cellIndices">Indices of cells to deselect.</param>
		public override void HandleCellsDeselected(HashSet<int> cellIndices)
		{
			// Get the zids for the selected items.
			HashSet<string> zids = GetUserZidsAtIndices(cellIndices);
			
			// Remove zids from selections.
			foreach (string zid in zids)
			{
				userZidSelections.Remove(zid);
			}

			// Notify listeners of change in selections.
			NotifySelectionsChanged();
		}

		/// <summary>
		/// Handles when the user attempts to select max cells.
		/// </summary>
		/// <param name="cellIndices">Cell indices.</param>
		public override void HandleMaxCellsSelected(HashSet<int> cellIndices)
		{
			// Get the zids for the selected items.
			HashSet<string> zids = GetUserZidsAtIndices(cellIndices);
	
			if (null != maxUsersSelected)
			{
				maxUsersSelected(zids);
			}
		}

		/// <summary>
		/// Sets the users.
		/// </summary>
		/// <param name="users">Users.</param>
		private void SetUsers(List<CheckableDictionary> users)
		{
			RemoveAllUsers();
			// AddUsers with true fires the refresh after repopulating.
			AddUsers(users, true);
		}
		
		/// <summary>
		/// Removes all the users.
		/// </summary>
		private void RemoveAllUsers()
		{
			userZids = new List<string>();
			usersByZid = new Dictionary<string, CheckableDictionary>();
		}
		
		/// <summary>
		/// Gets a list of entries.
		/// </summary>
		/// <returns>The entries.</returns>
		private List<CheckableDictionary> GetUserData()
		{
			if (!IsInitialized())
			{
				return null;
			}
			
			// Dictionary enumeration order is unspecified, so this copy is not guaranteed to
			// follow userZids order.
			var users = usersByZid.Values;
			List<CheckableDictionary> userDictionaries = new List<CheckableDictionary>(users);
			return userDictionaries;
		}

		/// <summary>
		/// Filters by name.
		/// </summary>
		/// <param name="name">Name.</param>
		public void FilterByName(string name)
		{
			// Restore user data before we filter.
			if (null != preFilterUsers)
			{
				// Restore the full list first so the new text is matched against everyone.
				// Otherwise typing "an" after "ann" could not bring back users that "ann" removed.
				SetUsers(preFilterUsers);
			}
			
			// Retaken after the restore, so it always holds the unfiltered set. On the first call
			// it captures the users as they are now.
			preFilterUsers = GetUserData();

			// No catches, refresh and return.
			if (string.IsNullOrEmpty(name))
			{
				FireRefreshEvent();
				return;
			}
			
			// Case-insensitive substring match; for example, "Ann" matches "Joanna".
			string testName = name.ToLower();
			bool refresh = false;

			foreach (CheckableDictionary userDict in preFilterUsers)
			{
				// Get the name.
				var zid = userDict.GetString(ZidKey, string.Empty);
				var userName = userDict.GetString(NameKey, string.Empty);
				if (!userName.ToLower().Contains(testName))
				{
					refresh = true;
					// RemoveUser fires no event, so a single refresh follows the loop.
					RemoveUser(zid);
				}
			}

			// Refresh the table view if necessary.
			if (refresh)
			{
				this.FireRefreshEvent();
			}
		}
		
		/// <summary>
		/// Return true to keep the user.
		/// </summary>
		public delegate bool KeepUserFilterHandler(string zid, CheckableDictionary userDictionary);
		public delegate void UserSelectionEvent(HashSet<string> zids);
		
		/// <summary>
		/// Removes users failing the filter without firing a refresh. Users removed after
		/// preFilterUsers was taken come back on the next FilterByName.
		/// </summary>
		public void PermanentFilter(KeepUserFilterHandler filterDelegate)
		{
			HashSet<string> zidsToRemove = new HashSet<string>();
			foreach (KeyValuePair<string, CheckableDictionary> userItem in this.usersByZid)
			{
				if (!filterDelegate(userItem.Key, userItem.Value))
				{
					zidsToRemove.Add(userItem.Key);
				}
			}
			
			// Removal happens in a second pass because the dictionary cannot change while it is
			// being enumerated.
			foreach (string zid in zidsToRemove)
			{
				this.RemoveUser(zid);
			}
		}
	} // class UserListDataSource
} // namespace Wellezo.Poker.Unity.UserList
