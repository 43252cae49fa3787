/*
 * Builds one dictionary of display values per friend for a dynamic friend-list table, and asks the
 * table to refresh whenever presence, the friend list, private chat counts, muting or player
 * presence change. Start requests the presence, muted-users and table features. Loading presence
 * then subscribes to zoom responses and requests the friend list, and private chat when both
 * levers are on. RefreshItems turns the presence feature's sorted friends into rows. Each row
 * prefers live player presence while a subscription is active and falls back to zoom data
 * otherwise. Two caches carry online and newly-offline state from one refresh to the next, and
 * OnDestroy detaches every handler.
 */
namespace Wellezo.Poker.Unity.FriendPresence
{
	using Wellezo.Casino;
	using Wellezo.Casino.Auth;
	using Wellezo.Casino.Chat;
	using Wellezo.Casino.FeatureFramework;
	using Wellezo.Casino.FriendManagement;
	using Wellezo.Casino.Platform.SmartFox.Packets.Model;
	using Wellezo.Casino.PrivateChat;
	using Wellezo.Casino.Smartfox;
	using Wellezo.Casino.Social.Feature;
	using Wellezo.Casino.Unity.UI.DynamicTable;
	using Wellezo.Casino.Utility;
	using Wellezo.Casino.Zoom;
	using Wellezo.Poker.Features.FriendPresence;
	using Wellezo.Poker.Smartfox;
	using Wellezo.Poker.Table;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	/// <summary>
	/// Implements the presence listener so that presence updates trigger a refresh, and so that the
	/// subscription state decides whether live presence is read at all.
	/// </summary>
	public class FriendPresenceDataSource : DynamicPropertyDataSource, IPlayerPresenceSubscriptionListener
	{
		/// <summary>
		/// Keys of each row dictionary. ZidKey's literal is also read directly in
		/// CacheOnlineFriends.
		/// </summary>
		public const string ZidKey = "zid";
		public const string SnidKey = "snid";
		public const string UidKey = "uid";
		public const string SnUidKey = "SnUid";
		public const string ImageUrlKey = "imageUrl";
		public const string NameKey = "name";
		public const string FriendObjectKey = "friendObject";
		public const string FullNameKey = "fullName";
		public const string IsOnlineKey = "isOnline";
		public const string LastLoginUnixTimeKey = "lastLoginUnixTime";
		public const string LastNameKey = "lastName";
		public const string TableStakesKey = "tableStakes";
		public const string BigBlindKey = "bigBlind";
		public const string UnreadMessageCountKey = "unreadMessageCount";
		public const string UserLocationKey = "userLocation";
		public const string ZTrackPhylumKey = "ztrackPhylum";
		public const string ZTrackClassKey = "ztrackClass";

		/// <summary>
		/// Values stored under PlayerStatusKey.
		/// </summary>
		public const string PlayerStatusOffline = "Offline";
		public const string PlayerStatusTournament = "Tournament";
		public const string PlayerStatusTable = "Table";
		public const string PlayerStatusLobby = "Lobby";

		/// <summary>
		/// Despite lacking the Key suffix, HasUnreadMessages is used as a row key like the others.
		/// </summary>
		public const string HasUnreadMessages = "hasUnreadMessages";
		public const string IsMutedKey = "isMuted";
		public const string HasMessagesKey = "hasMessages";
		public const string WasOnlineInLastXDaysKey = "wasOnlineInLastXDays";
		public const string IsActiveKey = "isActive";
		public const string LastLoginLabelKey = "lastLoginLabel";
		public const string ServerIdKey = "serverId";
		public const string RoomIdKey = "roomId";
		public const string ShowJoinButtonKey = "showJoinButton";
		public const string CanPrivateChatKey = "canPrivateChat";
		public const string ShowChatButtonKey = "showChatButton";
		public const string ShowInviteButtonKey = "showInviteButton";
		public const string PlayerStatusKey = "playerStatus";

		/// <summary>
		/// Localization keys, resolved with ZLocalize when a row is built.
		/// </summary>
		private const string TableStakesLocKey = "friendlist.cell.tableStakes";
		private const string OfflineLocKey = "friendlist.cell.offline";
		private const string LobbyLocKey = "friendlist.cell.lobby";
		private const string TournamentLocKey = "friendlist.cell.tournament";
		private const string SameRoomLocKey = "friendlist.cell.sameRoom";

		/// <summary>
		/// When non-empty, these are copied into every row.
		/// </summary>
		public string zTrackPhylum;
		public string zTrackClass;

		private TableConfiguration tableModelConfig;
		/// <summary>
		/// Private chat is requested only when both levers are true. Yet privateChatFeatureLever
		/// alone decides ShowChatButtonKey and whether mute and message state are computed.
		/// </summary>
		public string socialHubFeatureLever = "feature.UnifiedClient.UseSocialHub";
		public string privateChatFeatureLever = "feature.UnifiedClient.PrivateChat";
		/// <summary>
		/// Holds the zids that were online at the previous refresh. ConvertFriendToDict reads it
		/// before CacheOnlineFriends updates it, which is how a friend who just went offline is
		/// detected.
		/// </summary>
		private HashSet<string> onlineFriendsCache = new HashSet<string>();
		/// <summary>
		/// Maps a zid to the unix second at which that friend was first seen offline after being
		/// online. This time takes precedence over the server's lastPokerLogin.
		/// </summary>
		private Dictionary<string, long> newlyOfflineFriendsCache = new Dictionary<string, long>();
		
		// Feature Requests
		private ICancelable featuresFeatureRequest = EmptyCancelable.Instance;
		/// <summary>
		/// Each request starts as EmptyCancelable, so OnDestroy can cancel all of them whether or
		/// not they were ever issued.
		/// </summary>
		private ICancelable friendListFeatureRequest = EmptyCancelable.Instance;
		private ICancelable privateChatFeatureRequest = EmptyCancelable.Instance;

		// Player Presence Subscription
		private bool isPlayerPresenceSubscriptionActive = false;

		public FriendPresenceDataSource()
		{
		}

		/// <summary>
		/// The three requests are combined so one Cancel stops them all. Until the table feature
		/// arrives, tableModelConfig is null and CanPlayerSendInvite returns false.
		/// </summary>
		private void Start()
		{
			CasinoFeatureRegistry f = CasinoApp.instance.features;
			featuresFeatureRequest = CompositeCancelable.From(
				f.Request<FriendPresenceFeature>(OnFriendPresenceFeatureLoaded, false),
				f.Request<MutedUsers>(OnMutedUsersLoaded, false),
				f.Request<PokerTableFeature>(OnTableFeatureLoaded, false)
			);
		}

		/// <summary>
		/// Pending requests are cancelled before handlers are removed. Features already loaded are
		/// found through GetCached and detached one by one, each guarded against not having loaded.
		/// </summary>
		private void OnDestroy()
		{
			featuresFeatureRequest.Cancel();
			friendListFeatureRequest.Cancel();
			privateChatFeatureRequest.Cancel();

			CasinoFeatureRegistry features = CasinoApp.instance.features;

			FriendPresenceFeature friendPresence = features.GetCached<FriendPresenceFeature>();
			if (friendPresence != null)
			{
				friendPresence.ZoomResponseReceived -= OnZoomResponseReceived;
			}

			PrivateChat privateChat = features.GetCached<PrivateChat>();
			if (privateChat != null)
			{
				privateChat.PrivateChatMessageCountsChanged -= OnPrivateChatMessageCountsChanged;
			}
			FriendListFeature friendList = features.GetCached<FriendListFeature>();
			if (friendList != null)
			{
				friendList.FriendListUpdated -= OnFriendListUpdated;
			}
			MutedUsers mutedUsers = features.GetCached<MutedUsers>();
			if (mutedUsers != null)
			{
				mutedUsers.UserMuted -= OnUserMuted;
			}
		}

		/// <summary>
		/// Returns null while the presence feature isn't loaded; its load callback forces a refresh
		/// later. CacheOnlineFriends runs after conversion so the conversion still sees the
		/// previous refresh's online set.
		/// </summary>
		protected override IList<CheckableDictionary> RefreshItems()
		{
			FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetCached<FriendPresenceFeature>();
			if (friendPresence == null)
			{
				return null;
			}

			IList<CheckableDictionary> friendDataList = ConvertFriendsToDicts(friendPresence.SortPokerFriends());
			CacheOnlineFriends(friendDataList);
			return friendDataList;
		}

		/// <summary>
		/// Subscribes to zoom responses, conditionally requests private chat, always requests the
		/// friend list, then forces a refresh so rows appear with the data already available.
		/// </summary>
		private void OnFriendPresenceFeatureLoaded(FriendPresenceFeature friendPresenceFeature)
		{
			Configuration levers = CasinoApp.instance.levers;
			friendPresenceFeature.ZoomResponseReceived += OnZoomResponseReceived;

			CasinoFeatureRegistry registry = CasinoApp.instance.features;
			if (levers.Get<bool>(socialHubFeatureLever, false) && levers.Get<bool>(privateChatFeatureLever, false))
			{
				privateChatFeatureRequest = registry.Request<PrivateChat>(OnPrivateChatLoaded, false);
			}
			friendListFeatureRequest = registry.Request<FriendListFeature>(OnFriendListFeatureLoaded, false);

			NotifyShouldRefresh(true);
		}

		private void OnPrivateChatLoaded(PrivateChat privateChat)
		{
			privateChat.PrivateChatMessageCountsChanged += OnPrivateChatMessageCountsChanged;
		}

		private void OnFriendListFeatureLoaded(FriendListFeature friendList)
		{
			friendList.FriendListUpdated += OnFriendListUpdated;
			// A list that loaded (or was refreshed) before this subscription is shown as well.
			NotifyShouldRefresh(true);
		}

		private void OnMutedUsersLoaded(MutedUsers mutedUsers)
		{
			mutedUsers.UserMuted += OnUserMuted;
		}

		/// <summary>
		/// When the feature has no table, tableModelConfig stays null and no invite buttons are
		/// shown.
		/// </summary>
		private void OnTableFeatureLoaded(PokerTableFeature tableFeature)
		{
			if (tableFeature.table == null)
			{
				return;
			}

			tableModelConfig = tableFeature.table.config;
		}

		private void OnFriendListUpdated(FriendListFeature feature)
		{
			NotifyShouldRefresh(true);
		}

		public void OnPlayerPresenceUpdated(PlayerPresence playerPresence)
		{
			NotifyShouldRefresh(true);
		}

		/// <summary>
		/// While false, ConvertFriendToDict skips PlayerPresenceFeature entirely and every row is
		/// built from zoom data.
		/// </summary>
		public void OnPlayerPresenceSubscriptionChanged(bool subscribed)
		{
			isPlayerPresenceSubscriptionActive = subscribed;
		}

		private void OnZoomResponseReceived(ZoomDataTransferObject zoomData)
		{
			NotifyShouldRefresh(true);
		}

		private void OnPrivateChatMessageCountsChanged(IDictionary<long, int> conversations)
		{
			NotifyShouldRefresh(true);
		}

		/// <summary>
		/// Refreshes only when snUid parses into snid and uid and that user is a friend, since
		/// muting changes IsMutedKey and CanPrivateChatKey.
		/// </summary>
		private void OnUserMuted(string snUid, bool muted)
		{
			FriendListFeature friendList = CasinoApp.instance.features.GetCached<FriendListFeature>("FriendList");
			if (friendList != null)
            {
				Snid snid = null;
				Uid uid = null;
				if (SnidUid.SnidUidFromZid(snUid, out snid, out uid) && friendList.IsFriend(snid, uid))
                {
					NotifyShouldRefresh(true);
				}
			}
		}

		private List<CheckableDictionary> ConvertFriendsToDicts(IEnumerable<FriendContainer> friends)
		{
			return friends.Select(x => ConvertFriendToDict(x)).ToList();
		}

		/// <summary>
		/// Returns an empty row when the presence feature or the friend is missing. Otherwise it
		/// fills defaults first, then chat state, name, presence or zoom location, tracking values
		/// and last-seen time, and finally derives IsActiveKey.
		/// </summary>
		private CheckableDictionary ConvertFriendToDict(FriendContainer friend)
		{
			Dictionary<string, object> friendData = new Dictionary<string, object>();
			FriendPresenceFeature friendPresenceFeature = CasinoApp.instance.features.GetCached<FriendPresenceFeature>("FriendPresenceFeature");
			if (friendPresenceFeature == null || friend == null)
			{
				return new CheckableDictionary(friendData);
			}

            bool allowChat = CasinoApp.instance.levers.Get<bool>(privateChatFeatureLever, false);
            string snidUid = SnidUid.CreateSnidUidString(friend.baseFriendData.Snid, friend.baseFriendData.Uid);
			// The offline defaults guarantee that IsOnlineKey exists even when the populate
			// methods return early. The (bool) casts further down depend on this and on the false
			// defaults set here.
			SetPlayerOffline(friendData, friend.baseFriendData.IsMobileUser);
			friendData[FriendObjectKey] = friend;
			friendData[ZidKey] = friend.zid.zLiveId;
			friendData[SnidKey] = friend.baseFriendData.Snid;
			friendData[UidKey] = friend.baseFriendData.Uid;
			friendData[SnUidKey] = snidUid;
			friendData[HasUnreadMessages] = false;
			friendData[HasMessagesKey] = false;
			friendData[WasOnlineInLastXDaysKey] = false;
			friendData[IsActiveKey] = false;
			friendData[ShowChatButtonKey] = allowChat;
			friendData[IsMutedKey] = false;
			friendData[CanPrivateChatKey] = false;

			if (allowChat)
			{
				MutedUsers mutedUsers = CasinoApp.instance.features.GetCached<MutedUsers>("MutedUsers");
				bool isMuted = mutedUsers != null && mutedUsers.IsUserMuted(snidUid);
				// Chatting needs the server's canPrivateChat flag and the friend not being muted.
				// Message counts are looked up only when both hold.
				bool canPrivateChat = friend.pokerFriendData.canPrivateChat && !isMuted;

				friendData[IsMutedKey] = isMuted;
				friendData[CanPrivateChatKey] = canPrivateChat;

				if (canPrivateChat)
                {
					PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>("feature.UnifiedClient.PrivateChat");
					if (privateChat != null)
					{
						long zid = friend.zid.zLiveIdLong;
						int messageCount = 0;
						// A negative zid skips the lookup, and a missing entry leaves messageCount
						// at 0. Only a positive count sets the unread fields.
						if (zid > -1 && privateChat.messageCounts.TryGetValue(zid, out messageCount) && messageCount > 0)
						{
							friendData[UnreadMessageCountKey] = messageCount.ToString();
							friendData[HasUnreadMessages] = true;
						}
						IList<PrivateChatMessage> history = privateChat.GetCachedPrivateChatHistory(zid, 1);
						// HasMessagesKey is true when at least one history message is cached or
						// there are unread messages.
						friendData[HasMessagesKey] = history.Count > 0 || messageCount > 0;
					}
				}
			}

			if (friend.baseFriendData != null)
			{
				friendData[ImageUrlKey] = friend.baseFriendData.largeProfilePictureUrl;
				friendData[NameKey] = friend.baseFriendData.firstName;
				friendData[LastNameKey] = friend.baseFriendData.lastName;
				friendData[FullNameKey] = string.Format("{0} {1}", friend.baseFriendData.firstName,friend.baseFriendData.lastName);
			}

			PlayerPresence playerPresence = null;
			PlayerPresenceFeature playerPresenceFeature = CasinoApp.instance.features.GetCached<PlayerPresenceFeature>("feature.UnifiedClient.PlayerPresenceFeature");
			// Live presence is read only while subscribed. With no subscription or no known
			// presence, zoom data decides the location.
			if (playerPresenceFeature != null && isPlayerPresenceSubscriptionActive)
			{
				playerPresence = playerPresenceFeature.GetLastKnownPresenceOfPlayer(snidUid);
			}

			if (playerPresence != null)
			{
				PopulateDictFromPlayerPresence(friendData, playerPresence, friend.baseFriendData.IsMobileUser);
			}
			else
			{
				PopulateDictFromZoomData(friendData, friend);
			}

			if (!string.IsNullOrEmpty(zTrackPhylum))
			{
				friendData[ZTrackPhylumKey] = zTrackPhylum;
			}

			if (!string.IsNullOrEmpty(zTrackClass))
			{
				friendData[ZTrackClassKey] = zTrackClass;
			}

			// The last-seen time comes from the first source that applies. Example: a friend
			// online at the previous refresh and offline now gets the current time, which is also
			// stored. On the next refresh CacheOnlineFriends has removed them, so the stored time
			// is reused. Failing both, lastPokerLogin is used, and with none unixTime stays 0 and
			// no key is written.
			if (friend.pokerFriendData != null)
			{
				long unixTime = 0;
				long utcUnixTime = System.DateTime.Now.ToUnixTimeInSeconds();

				if (onlineFriendsCache.Contains(friend.zid.zLiveId) && !(bool)friendData[IsOnlineKey])
				{
					unixTime = utcUnixTime;
					newlyOfflineFriendsCache[friend.zid.zLiveId] = unixTime;
				}
				else if (!newlyOfflineFriendsCache.TryGetValue(friend.zid.zLiveId, out unixTime))
				{
					if (friend.pokerFriendData.lastPokerLogin.HasValue)
					{
						unixTime = friend.pokerFriendData.lastPokerLogin.Value.ToUnixTimeInSeconds();
					}
				}

				if (unixTime > 0)
				{
					friendData[LastLoginUnixTimeKey] = unixTime;
				}

				// With the default 60 days the limit is 5,184,000 seconds. A friend seen 10 days
				// ago (864,000 seconds) counts as recent. A unixTime of 0 gives a difference of
				// the whole epoch, so it never counts.
				long maxDaysAllowedSinceLastSeen = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.MaxDaysActiveBuddies", 60);
				long maxSecondsAllowedSinceLastSeen = (long)TimeSpan.FromDays(maxDaysAllowedSinceLastSeen).TotalSeconds;
				if (utcUnixTime - unixTime < maxSecondsAllowedSinceLastSeen)
				{
					friendData[WasOnlineInLastXDaysKey] = true;
				}
			}

			// A row is active when it has messages, was seen within the lever's window, or is
			// online.
			if ((bool)friendData[HasMessagesKey] || (bool)friendData[WasOnlineInLastXDaysKey] || (bool)friendData[IsOnlineKey])
			{
				friendData[IsActiveKey] = true;
			}

			return new CheckableDictionary(friendData);
		}

		/// <summary>
		/// Copies presence fields through the shared helper, then picks the online or offline
		/// invite rule. This path never sets ShowJoinButtonKey.
		/// </summary>
		private void PopulateDictFromPlayerPresence(Dictionary<string, object> dict, PlayerPresence playerPresence, bool isMobileUser)
		{
			if (dict == null || playerPresence == null)
			{
				return;
			}

			Wellezo.Poker.Unity.UI.Social.PlayerPresenceData.AddPlayerPresenceToDictionary(dict, playerPresence);

			if (playerPresence.isOnline)
			{
				int serverId = playerPresence.serverId;
				int roomId = playerPresence.roomId;
				dict[ShowInviteButtonKey] = ShouldShowOnlineInviteButton(serverId, roomId);
			}
			else
			{
				dict[ShowInviteButtonKey] = ShouldShowOfflineInviteButton(isMobileUser);
			}
		}

		/// <summary>
		/// Location is chosen in order: lobby, tournament server, joinable table, then offline as
		/// the fallback. Server and room stay -1 without zoom data and still go through these
		/// checks.
		/// </summary>
		private void PopulateDictFromZoomData(Dictionary<string, object> dict, FriendContainer friend)
		{
			FriendPresenceFeature friendPresenceFeature = CasinoApp.instance.features.GetCached<FriendPresenceFeature>("FriendPresenceFeature");

			if (dict == null || friendPresenceFeature == null || friend == null || friend.baseFriendData == null)
			{
				return;
			}

			if (!friend.IsOnline())
            {
				SetPlayerOffline(dict, friend.baseFriendData.IsMobileUser);
				return;
			}

			int serverId = -1;
			int roomId = -1;
			if (friend.zoomFriendData != null)
			{
				roomId = friend.zoomFriendData.roomId;
				serverId = friend.zoomFriendData.serverId;
				dict[ServerIdKey] = serverId;
				dict[RoomIdKey] = roomId;
			}

			dict[IsOnlineKey] = true;
			dict[ShowJoinButtonKey] = ShouldShowJoinButton(serverId, roomId);
			dict[ShowInviteButtonKey] = ShouldShowOnlineInviteButton(serverId, roomId);

			if (friendPresenceFeature.IsLobby(roomId))
			{
				SetUserLocationLabel(dict, LobbyLocKey.ZLocalize());
				dict[PlayerStatusKey] = PlayerStatusLobby;
			}
			else if (friendPresenceFeature.IsServerTypeTournament(serverId))
			{
				SetUserLocationLabel(dict, TournamentLocKey.ZLocalize());
				dict[PlayerStatusKey] = PlayerStatusTournament;
			}
			else if (LiveJoinFeature.IsServerJoinable(serverId) && friendPresenceFeature.IsAtTable(roomId))
			{
				dict[PlayerStatusKey] = PlayerStatusTable;
				if (friendPresenceFeature.IsSameRoom(roomId, serverId))
				{
					SetUserLocationLabel(dict, SameRoomLocKey.ZLocalize());
				}
				else
				{
					// A friend at a table in another room shows the formatted stakes and big blind
					// in place of a location label.
					SetTableStakesLabel(dict, TableStakesLocKey.ZLocalize(friend.zoomFriendData.formattedRoomStakes), friend.zoomFriendData.bigBlind);
				}
			}
			else
			{
				SetPlayerOffline(dict, friend.baseFriendData.IsMobileUser);
			}
		}

		/// <summary>
		/// Adds each online row's zid and removes each offline one, so the set mirrors the latest
		/// refresh for the next one.
		/// </summary>
		private void CacheOnlineFriends(IList<CheckableDictionary> friends)
		{
			foreach (var friendData in friends)
			{
				if (friendData.GetBoolStrict(IsOnlineKey))
				{
					onlineFriendsCache.Add(friendData.GetStringStrict("zid"));
				}
				else
				{
					onlineFriendsCache.Remove(friendData.GetStringStrict("zid"));
				}
			}
		}

		private void SetPlayerOffline(Dictionary<string, object> dict, bool isMobileUser)
		{
			dict[UserLocationKey] = OfflineLocKey.ZLocalize();
			dict[IsOnlineKey] = false;
			dict[PlayerStatusKey] = PlayerStatusOffline;
			dict[ShowInviteButtonKey] = ShouldShowOfflineInviteButton(isMobileUser);
		}

		private void SetUserLocationLabel(Dictionary<string, object> dict, string text)
		{
			dict[UserLocationKey] = text;
		}

		/// <summary>
		/// Removing the location label lets the cell show stakes alone.
		/// </summary>
		private void SetTableStakesLabel(Dictionary<string, object> dict, string text, long bigBlind)
		{
			dict[BigBlindKey] = bigBlind;
			dict[TableStakesKey] = text;
			dict.Remove(UserLocationKey);
		}

		/// <summary>
		/// Joining needs all of: joining allowed, the friend at a table on a joinable server, not
		/// in the local player's room, and not in a lobby.
		/// </summary>
		private bool ShouldShowJoinButton(int serverId, int roomId)
		{
			FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetCached<FriendPresenceFeature>("FriendPresenceFeature");
			if (friendPresence == null)
			{
				return false;
			}
			return friendPresence.CanJoinFriend() && friendPresence.IsAtTable(roomId) && LiveJoinFeature.IsServerJoinable(serverId)
				&& !friendPresence.IsSameRoom(roomId, serverId) && !friendPresence.IsLobby(roomId);
		}

		/// <summary>
		/// Online friends are invitable when not at a table, or when at a table in another room on
		/// a non-tournament server, and only if the local player can send invites.
		/// </summary>
		private bool ShouldShowOnlineInviteButton(int serverId, int roomId)
		{
			FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetCached<FriendPresenceFeature>("FriendPresenceFeature");
			if (friendPresence == null)
			{
				return false;
			}
			bool canInviteSameRoom = !friendPresence.IsSameRoom(roomId, serverId) && !friendPresence.IsServerTypeTournament(serverId);
			bool notAtTable = !friendPresence.IsAtTable(roomId) || canInviteSameRoom;
			return notAtTable && CanPlayerSendInvite();
		}

		/// <summary>
		/// Offline friends are invitable only when they are mobile users and the local player can
		/// send invites.
		/// </summary>
		private bool ShouldShowOfflineInviteButton(bool isTargetMobileUser)
		{
			return isTargetMobileUser && CanPlayerSendInvite();
		}

		/// <summary>
		/// Invites need a poker session on a server with roomId above 1, a server type other than
		/// Shootout or SitNGo, and a loaded table configuration whose game type isn't Jump.
		/// </summary>
		private bool CanPlayerSendInvite()
		{
			PokerSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (session == null ||
				session.currentServer == null ||
				session.roomId <= 1 ||
				session.currentServer.serverType == ServerInformation.ServerType.Shootout ||
				session.currentServer.serverType == ServerInformation.ServerType.SitNGo ||
				tableModelConfig == null ||
				tableModelConfig.gameType == TableConfiguration.GameType.Jump)
			{
				return false;
			}
			return true;
		}
	}
}
