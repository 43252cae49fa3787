/*
 * Holds one leaderboard row keyed by social network id and uid, with rank, score, tier and name
 * set by the caller. The picture URL is resolved only when read, and whether the row is the
 * logged-in user is fixed at construction.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.Features.LeaguesV2
{
	public class LeaderboardPlayer
	{
		public const int UnknownTier = -1;

		public readonly Snid snid;
		public readonly Uid uid;

		public int ranking;
		public long score;
		public int tier = UnknownTier;
		public string name;
		
		private string profilePictureUrlInternal;
		public string profilePictureUrl
		{
			// Falls back in order: an explicitly set URL, then the logged-in user's own picture,
			// then the large picture of a matching cached friend. It returns null when none of
			// these applies.
			get
			{
				if (!string.IsNullOrEmpty(profilePictureUrlInternal))
				{
					return profilePictureUrlInternal;
				}
				
				if (isUser)
				{
					return CasinoApp.instance.user.userData.picture;
				}
				
				FriendListFeature friendListFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();
				if (friendListFeature == null)
				{
					return null;
				}

				FriendContainer friend = friendListFeature.GetFriend(snid, uid);
				if (friend == null)
				{
					return null;
				}
				
				BaseFriendListData baseFriend = friend.baseFriendData;
				if (baseFriend == null)
				{
					return null;
				}

				return baseFriend.largeProfilePictureUrl;
			}

			set { profilePictureUrlInternal = value; }
		}
		public readonly bool isUser;

		public LeaderboardPlayer(Snid snid, Uid uid)
		{
			this.snid = snid;
		    this.uid = uid;
			// Compares raw snid and uid values with the logged-in user, and is false when the app
			// or user data is not available yet.
			isUser = CasinoApp.IsInstanceValid() &&
					 CasinoApp.instance.user != null &&
					 CasinoApp.instance.user.userData != null &&
					 CasinoApp.instance.user.userData.snid.snid == snid.snid &&
					 CasinoApp.instance.user.userData.uid.uid == uid.uid;
		}
	}
}
