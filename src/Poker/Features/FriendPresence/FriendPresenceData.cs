/*
 * Holds two friend-presence switches: whether to show the friends list and whether friends may
 * join. The parameterless constructor turns both on, while reading from a dictionary treats a
 * missing key as off.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.FriendPresence
{
	public class FriendPresenceData
	{
		private const string ShowFriendsListLeverKey = "FP_Show";
		private const string AllowFriendJoinLeverKey = "FP_Join";
		
		public bool showFriendsListLever;
		public bool allowFriendJoinLever;
		
		public FriendPresenceData()
		{
			this.showFriendsListLever = true;
			this.allowFriendJoinLever = true;   
		}
		
		public FriendPresenceData(CheckableDictionary data)
		{
			this.showFriendsListLever = data.GetBool(ShowFriendsListLeverKey, false);
			this.allowFriendJoinLever = data.GetBool(AllowFriendJoinLeverKey, false);
		}
	}
}
