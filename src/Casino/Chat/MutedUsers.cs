/*
 * Keeps a set of muted user ids that survives restarts by storing it as a JSON array in per-user
 * local storage. The set is loaded once, when the feature is built. Each change that actually adds
 * or removes an id rewrites the whole array and then raises UserMuted with the id and its new
 * state.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Chat
{
    [CasinoFeature(Name)]
	public sealed class MutedUsers : InstantFeature
	{
		public const string Name = "MutedUsers";
		private const string LocalStorageMutedUsersKey = "SmartfoxChat_MutedUsers";

		public event UserMutedHandler UserMuted;
		/// <summary>
		/// muted is true after a mute and false after an unmute, and the handler runs only after
		/// the new set has been saved.
		/// </summary>
		public delegate void UserMutedHandler(string zid, bool muted);

        private readonly ILocalStorage storage = LocalStorage.instance;
		private readonly HashSet<string> users;

        public MutedUsers()
		{
			users = LoadMutedUsers();
		}

		public bool IsUserMuted(string zid)
		{
			return users.Contains(zid);
		}

		private void SaveMutedUsers()
		{
			var userList = new List<string>(users.Count);
			foreach (var user in users)
			{
				userList.Add(user);
			}
			storage.SetStringForUser(LocalStorageMutedUsersKey, Json.Serialize(userList));
		}

		private HashSet<string> LoadMutedUsers()
		{
			var serializedList = storage.GetStringForUser(LocalStorageMutedUsersKey, null);
			if (!string.IsNullOrEmpty(serializedList))
			{
				try
				{
					// A stored value that is not a list of strings throws inside the try, is
					// logged, and leaves the set empty.
					var deserialized = (IList<object>)Json.Deserialize(serializedList);

					var users = new HashSet<string>();
					for (int i = 0, count = deserialized.Count; i < count; ++i)
					{
						users.Add((string)deserialized[i]);
					}
					return users;
				}
				catch (Exception e)
				{
					Log.instance.Error("Could not load saved muted users. Exception=\"{0}\"", e);
				}
			}

			return new HashSet<string>();
		}

		public void MuteUser(string zid)
		{
			// HashSet.Add returns false for an id that is already muted, so a repeated mute
			// neither saves nor notifies; Remove works the same way for unmute.
			bool added = users.Add(zid);
			if (added)
			{
				SaveMutedUsers();
				if (UserMuted != null)
				{
					UserMuted(zid, true);
				}
			}
		}

		public void UnmuteUser(string zid)
		{
			bool removed = users.Remove(zid);
			if (removed)
			{
				SaveMutedUsers();
				if (UserMuted != null)
				{
					UserMuted(zid, false);
				}
			}
		}

	    protected override void Dispose(bool disposing)
	    {
	        UserMuted = null;

            base.Dispose(disposing);
        }
	}
}
