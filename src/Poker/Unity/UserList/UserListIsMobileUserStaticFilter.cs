/*
 * Permanently drops from the UserListDataSource on the same object every user whose isMobileUser
 * flag differs from boolPropertyValue. It hooks the source's usersAddedToDataSource event, which
 * Init raises after adding users, and unhooks it on destroy.
 */
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Unity.UserList
{
	/// <summary>
	/// Filters users by the isMobileUser property.
	/// </summary>
	[UnityEngine.RequireComponent(typeof(UserListDataSource))]
	public class UserListIsMobileUserStaticFilter: Behavior
	{
		private UserListDataSource dataSource;
		
		[UnityEngine.SerializeField]
		private bool boolPropertyValue;
		
		public void Awake()
		{
			this.dataSource = this.GetComponent<UserListDataSource>();
			AssertTrue(this.dataSource != null, "this.dataSource was null", "DynamicTable");
			this.dataSource.usersAddedToDataSource += this.Filter;
		}
		
		public void OnDestroy()
		{
			if (null != this.dataSource)
			{
				this.dataSource.usersAddedToDataSource -= this.Filter;
			}
		}
		
		/// <summary>
		/// PermanentFilter removes each user this predicate rejects and raises no refresh event
		/// itself.
		/// </summary>
		private void Filter(DynamicViewDataSource datasource)
		{
			AssertTrue((datasource is UserListDataSource), "dataSource was not a UserListDataSource", "DynamicTable");
			UserListDataSource data = (datasource as UserListDataSource);
			
			data.PermanentFilter(DoesUserMatchCriteria);
		}
		
		private bool DoesUserMatchCriteria(string zid, CheckableDictionary userDictionary)
		{
			// Reads the flag PopulateUserListWithFriends stored under KeyIsMobileUser; a mismatch
			// returns false, so that user is removed.
			return boolPropertyValue == userDictionary.GetBoolStrict(PopulateUserListWithFriends.KeyIsMobileUser);
		}
	}
}
