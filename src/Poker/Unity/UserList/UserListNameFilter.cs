using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Unity.UserList
{
	/// <summary>
	/// Listens for input changes and updates the user list.
	/// </summary>
	[UnityEngine.RequireComponent(typeof(UserListDataSource))]
	public class UserListNameFilter : Behavior
	{
		// Inspector assigned members.
		public UIInput inputField;
		
		// Collaborators
		private UserListDataSource dataSource;
		
		/// <summary>
		/// Filter change handler.
		/// </summary>
		
		public delegate void FilterChangeHandler(string newText);
		
		/// <summary>
		/// Occurs when filter changed.
		/// </summary>
		public event FilterChangeHandler filterChanged;

		/// <summary>
		/// Setup.
		/// </summary>
		public void Awake()
		{
			dataSource = GetComponent<UserListDataSource>();
			AssertTrue(dataSource != null, "this.dataSource was null", "DynamicTable");
			
			AssertTrue(inputField != null, "this.inputField was null", "DynamicTable");
			// Both submit and every change run the filter, so it updates per keystroke and runs
			// again on submit with the same text.
			EventDelegate.Add(inputField.onSubmit, InputUpdated);
			EventDelegate.Add(inputField.onChange, InputUpdated);

			// Connect our list to the data source.
			this.filterChanged += dataSource.FilterByName;
		}
		
		/// <summary>
		/// Cleanup.
		/// </summary>
		public void OnDestroy()
		{
			EventDelegate.Remove(inputField.onSubmit, InputUpdated);
			EventDelegate.Remove(inputField.onChange, InputUpdated);

			this.filterChanged -= dataSource.FilterByName;
		}
		
		/// <summary>
		/// Called when the input field has been updated.
		/// </summary>
		public void InputUpdated()
		{
			// Notify our listeners, the filter has changed.
			if (null != filterChanged)
			{
				// Sends the whole current text; empty text restores every user.
				filterChanged(inputField.value);
			}
		}
	} // class UserListNameFilter
} // namespace Wellezo.Poker.Unity.UserList
