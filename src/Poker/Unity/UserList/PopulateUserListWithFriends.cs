using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using System.Collections.Generic;

namespace Wellezo.Poker.Unity.UserList
{
	/// <summary>
	/// Populates a UserListDataSource with data retrieved from the FriendListFeature.  
	/// </summary>
	internal class PopulateUserListWithFriends : Behavior
	{
		/// <summary>
		/// These key strings must stay equal to UserListDataSource.ZidKey, PortraitUrlKey and
		/// NameKey, because the data source reads entries by its own constants and drops any entry
		/// without a zid.
		/// </summary>
		private const string KeyZid = "zid";
		private const string KeyPortraitUrl = "portrait_url";
		private const string KeyName = "name";

		/// <summary>
		/// Key used to store whether or not the user is a mobile user.
		/// </summary>
		public const string KeyIsMobileUser = "isMobileUser";
		
		/// <summary>
		/// Optional in the inspector; Awake falls back to a UserListDataSource on the same
		/// GameObject.
		/// </summary>
		[UnityEngine.SerializeField]
		private UserListDataSource dataSource;

		// Members from Friends and Parters component.
		private FriendListFeature feature;

		// Feature related.
		private ICancelable friendListFeatureRequest = EmptyCancelable.Instance;
		
		/// <summary>
		/// Setup.
		/// </summary>
		public void Awake()
		{
			// Verify setup.
			if (null == dataSource)
			{
				this.dataSource = this.GetComponent<UserListDataSource>();
				AssertTrue(null != this.dataSource, "this.dataSource was null");
			}

			// Get the FriendListFeature.
			var casino = CasinoApp.instance;
			// FeatureReady may run after Awake returns, so the list is filled asynchronously; the
			// returned handle is kept so OnDestroy can cancel it.
			friendListFeatureRequest = casino.features.Request<FriendListFeature>(FeatureReady, false);
		}

		/// <summary>
		/// Cleanup.
		/// </summary>
		public void OnDestroy()
		{
			// The field starts as EmptyCancelable, so this call has a target even when no request
			// was stored.
			friendListFeatureRequest.Cancel();
		}
		
		/// <summary>
		/// Called when the FriendListFeature is ready.
		/// </summary>
		/// <param name="feature"></param>
		private void FeatureReady(FriendListFeature feature)
		{
			this.feature = feature;
			AssertTrue(null != this.feature, "Failed to get FriendListFeature");

			// Update the UI.
			PopulateList();
		}

		/// <summary>
		/// Populates our UI with player portraits.
		/// </summary>
		private void PopulateList()
		{
			AssertTrue(null != dataSource, "this.dataSource was null");
			AssertTrue(null != feature, "this.feature was null");

			var friendZids = this.feature.friendZids;
			// With no friend list, Init is never called, so the usersAddedToDataSource and
			// initialized events never fire and filters never run.
			if (null == friendZids)
			{
				return;
			}

			// numFriends is only a capacity hint; skipped friends leave the list shorter.
			List<CheckableDictionary> users = new List<CheckableDictionary>(feature.numFriends);

			// Iterate the friends and instantiate portraits for each.
			foreach (var zid in friendZids)
			{
				// If somehow this friend does not exist, skip the friend.
				var friendData = this.feature.GetFriend(zid);
				if(null == friendData)
				{
					continue;
				}

				// Get the data out of the friendData container.
				var baseData = friendData.baseFriendData;
				if (null == baseData)
				{
					continue;
				}

				Dictionary<string, object> userDictionary = 
					new Dictionary<string, object>();
				
				// The data source uses this string as the unique key, so two friends with the same
				// zLiveId keep only the first.
				userDictionary.Add(KeyZid, friendData.zid.zLiveId);
				userDictionary.Add(KeyPortraitUrl, baseData.largeProfilePictureUrl);
				userDictionary.Add(KeyIsMobileUser, baseData.IsMobileUser);
				
				string name = CasinoUtility.GenerateFriendName(baseData);
				userDictionary.Add(KeyName, name);

				CheckableDictionary entryDictionary = new CheckableDictionary(userDictionary);
				users.Add(entryDictionary);
			}

			// Init applies the users and fires the added event before the initialized event.
			dataSource.Init(users);
		}
	} // class PopulateUserListWithFriends
} // namespace Wellezo.Poker.Unity.UserList
