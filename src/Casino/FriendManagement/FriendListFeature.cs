/*
 * Loads the signed-in user's friend list and answers lookups on it. Init first tries an unexpired
 * per-user copy in LocalStorage and otherwise asks the server. Both paths go through
 * InitFriendList, which builds a zid-keyed table of FriendContainer objects, a snid/uid-to-zid map
 * and a list of friends with poker data, then saves the reply to the cache and raises
 * FriendListUpdated. The cache keys come from the user's zid and are dropped on logout.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Zoom;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Config;
using UnityEngine;

namespace Wellezo.Casino.FriendManagement
{
	[CasinoFeature("FriendList")]
	public class FriendListFeature : AjaxFeature 
	{
		public const string Name = "FriendList";
		/// <summary>
		/// A true value under this key in a friend entry is what makes InitFriendList attach
		/// PokerFriendListData.
		/// </summary>
		private const string IsPokerInstalledKey = "6";
		private const string ZidKey = "h";
		private const string FriendDictionaryKey = "friends";
		
		/// <summary>
		/// Reply code for a declined permission. Such a reply is rejected after its title, body and
		/// button texts are copied into the public fields below.
		/// </summary>
		private const int PermissionDeclinedCode = 111;
		private const string PermissionDeclinedTitleKey = "title";
		private const string PermissionDeclinedBodyKey = "body";
		private const string PermissionDeclinedButtonKey = "button";
		
		private const string CacheKeySuffix = "FriendCacheKey";
		private const string CacheExpireTimeKeySuffix = "FriendCacheExpireTimeKey";
		/// <summary>
		/// Lever giving how many seconds a saved list stays usable. Its default of 0 sets the
		/// expiry to the save time, and RestoreFromDiskCache needs the current time strictly before
		/// expiry, so the cache is then not read back.
		/// </summary>
		private const string ExpireDelayLeverKey = "feature.UnifiedClient.FriendCacheExpireTime";
		
		public bool permissionDenied = false;
		public string permissionDeclinedTitleText;
		public string permissionDeclinedBodyText;
		public string permissionDeclinedButtonText;
		
		
		long expireTime = 0;
		
		
		public delegate void FriendListUpdatedHandler(FriendListFeature feature);
		public event FriendListUpdatedHandler FriendListUpdated;
		
		/// <summary>
		/// Keyed by ZLiveId.ToString(); InitFriendList replaces the whole dictionary rather than
		/// editing it.
		/// </summary>
		Dictionary<string, FriendContainer> friendsByZid = new Dictionary<string, FriendContainer>();
		/// <summary>
		/// Null until the first list has been parsed, so friendsWithPokerData returns null before
		/// that.
		/// </summary>
		List<FriendContainer> pokerFriends;
		/// <summary>
		/// Maps the SnidUid string of each friend's network id and user id to the same zid string
		/// used in friendsByZid.
		/// </summary>
		Dictionary<string, string> snidUidToZidMap = new Dictionary<string, string>();
		
		/// <summary>
		/// The banner timestamps are held for callers through their properties; this class never
		/// reads or changes them itself.
		/// </summary>
		Dictionary<string, double> internalBuddyBannerTimeout = new Dictionary<string, double>();
		string internalCacheKey;
		
		string internalCacheExpireTimeKey;
		double internalBuddyBannerGlobalTimeout = 0;
		
        /// <summary>
        /// Also drops the list on EveryRCP refreshes, not only when the session changes.
        /// </summary>
        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
		{
			return reason == FeatureRefreshReason.EveryRCP 
	             || reason == FeatureRefreshReason.UserSessionChanged;
		}
	
		/// <summary>
		/// Built once as zid:FriendCacheKey, for example "123:FriendCacheKey" for zid 123. With no
		/// user or an empty zid it returns null without caching, so a later call tries again. The
		/// logout handler is removed before it is added, so it is never subscribed twice.
		/// </summary>
		protected string userFriendsCacheKey {
			get {
				if (internalCacheKey == null) {
					string userZid = this.userZid;
					if (string.IsNullOrEmpty(userZid)) {
						return null;
					}
					
					User user = CasinoApp.instance.user;
					if (user != null) {
						user.logout -= ResetCacheKey;
						user.logout += ResetCacheKey;
					}
					
					internalCacheKey = string.Format("{0}:{1}", userZid, CacheKeySuffix);
				}
				
				return internalCacheKey;
			}
		}
		
		/// <summary>
		/// Same scheme as userFriendsCacheKey, with its own logout handler, for the key that holds
		/// the expiry time.
		/// </summary>
		protected string userFriendCacheExpireTimeKey {
			get {
				if (internalCacheExpireTimeKey == null) {
					string userZid = this.userZid;
					if (string.IsNullOrEmpty(userZid)) {
						return null;
					}
					
					User user = CasinoApp.instance.user;
					if (user != null) {
						user.logout -= ResetCacheTimeExpireKey;
						user.logout += ResetCacheTimeExpireKey;
					}
					
					internalCacheExpireTimeKey = string.Format("{0}:{1}", userZid, CacheExpireTimeKeySuffix);
				}
				
				return internalCacheExpireTimeKey;
			}
		}
		
		string userZid {
			get {
				string userZid = string.Empty;
				User user = CasinoApp.instance.user;
				if (user != null) {
					userZid = user.zid;
				}
				return userZid;
			}
		}
		
		/// <summary>
		/// Returns true only when both keys exist, LocalStorage is usable, a saved reply is present
		/// and the current time is before its expiry.
		/// </summary>
		bool RestoreFromDiskCache() 
		{
			string cacheKey = userFriendsCacheKey;
			string cacheExpireTimeKey = userFriendCacheExpireTimeKey;
			if (cacheKey == null || cacheExpireTimeKey == null) {
				Singleton<Log>.instance.Error("FriendListFeature.RestoreFromDiskCache: Cannot get cache key since user data is not available.");
				return false;
			}
			
			if (!LocalStorage.IsInstanceValid()) {
				return false;
			}
			
			string friendListCache = LocalStorage.instance.GetString(cacheKey, null);
			long currentTime = DateTime.Now.ToUnixTimeInSeconds();
			expireTime = LocalStorage.instance.GetLong(cacheExpireTimeKey, 0L);			
			if (currentTime >= expireTime || string.IsNullOrEmpty(friendListCache)) {
				return false;
			}
			
			// Replaying the saved reply runs SaveToDiskCache, which moves the expiry to now plus
			// the lever delay. Putting the old value back stops each restore from extending the
			// cache. Example: saved at 1000 with a 600-second delay and restored at 1500, it still
			// expires at 1600, not 2100.
			long savedExpireTime = expireTime;
			InitFriendList(new AjaxResponse(friendListCache));
			expireTime = savedExpireTime;
			LocalStorage.instance.SetLong(cacheExpireTimeKey, expireTime);
			return true;
		}
		
		/// <summary>
		/// Save an ajax response to local storage.
		/// </summary>
		/// <param name="response">
		/// Response to cache locally.
		/// </param>
		void SaveToDiskCache(AjaxResponse response)
		{
			string cacheKey = userFriendsCacheKey;
			string cacheExpireTimeKey = userFriendCacheExpireTimeKey;
			if (cacheKey == null || cacheExpireTimeKey == null) {
				Singleton<Log>.instance.Error("FriendListFeature.SaveToDiskCache: Cannot get cache key since user data is not available.");
				return;
			}
			
			if (!LocalStorage.IsInstanceValid()) {
				return;
			}
			
			int delay = CasinoApp.instance.levers.Get<int>(ExpireDelayLeverKey, 0);
			expireTime = DateTime.Now.ToUnixTimeInSeconds() + delay;
			
			// Stored as the reply's text, which RestoreFromDiskCache turns back into a response
			// with the AjaxResponse string constructor.
			LocalStorage.instance.SetString(cacheKey, response.ToString());
			LocalStorage.instance.SetLong(cacheExpireTimeKey, expireTime);
		}
		
		
		/// <summary>
		/// Runs on logout: it unsubscribes itself and forgets the key, so the next user's zid
		/// builds a new one.
		/// </summary>
		void ResetCacheKey(User user, User.LogoutReason reason)
		{
			if (user != null) {
				user.logout -= ResetCacheKey;
			}
			
			internalCacheKey = null;
		}
		
		void ResetCacheTimeExpireKey(User user, User.LogoutReason reason)
		{
			if (user != null) {
				user.logout -= ResetCacheTimeExpireKey;
			}
			
			internalCacheExpireTimeKey = null;
		}
		
		protected override AjaxRequest GetRequest()
		{
			return new GetFriendListRequest();
		}

		protected override void Init()
		{
			// A list that is already loaded or freshly restored completes at once, with callbacks
			// deferred to the next frame; the server is asked only otherwise.
			if (this.isInitialized || RestoreFromDiskCache()) {
				FinishInitialization(true, true);
				return;
			}
			
			RefreshFeature();
		}
		
        protected override bool ValidateResponse(AjaxResponse response)
		{
			// The checks run in order: a failed or empty reply, then the permission-declined code,
			// then a missing friends entry each make the reply invalid.
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response)) {
				return false;
			}
			
			if (response.code == PermissionDeclinedCode) {
				HandlePermissionDenied(response.responseData);
				return false;
			}
			
			if (!response.responseData.Contains(FriendDictionaryKey)) {
				Singleton<Log>.instance.Channel(Name, "Response missing valid friend list!");
				return false;
			}
			
			return true;
		}
		
		protected override void HandleSuccess (AjaxResponse response)
		{
			InitFriendList(response);
			FinishInitialization(true);
		}
		
		protected override void HandleFailure (AjaxResponse response)
		{
			FinishInitialization(false);
		}
		
		private void HandlePermissionDenied (CheckableDictionary responseData)
		{
			if (responseData == null) {
				Singleton<Log>.instance.Error ("Response data is null in FriendListFeature.HandlePermissionDenied");
				return;
			}
			permissionDenied = true;
			permissionDeclinedTitleText = responseData.GetString(PermissionDeclinedTitleKey, string.Empty);
			permissionDeclinedBodyText = responseData.GetString(PermissionDeclinedBodyKey, string.Empty);
			permissionDeclinedButtonText = responseData.GetString(PermissionDeclinedButtonKey, string.Empty);
		}
		
		private void InitFriendList (AjaxResponse response)
		{
			// Building into new dictionaries and swapping them in at the end means lookups never
			// see a half-built list, and friends missing from the new reply disappear.
			Dictionary<string, FriendContainer> tempFriendsByZid = new Dictionary<string, FriendContainer>();
			Dictionary<string, string> tempSnidUidToZidMap = new Dictionary<string, string>();
			var friendArray = response.responseData.GetArrayCheckable<CheckableList>(FriendDictionaryKey);
			
			var arrayCount = friendArray.Count;
			int dictionaryCount;
			for(int i = 0; i < arrayCount; i++ ) {
				CheckableDictionary friendDict = friendArray.GetDictionaryCheckable<CheckableDictionary>(i);
				dictionaryCount = friendDict != null ? friendDict.Count : 0;
				
				if (dictionaryCount == 0) {
					Singleton<Log>.instance.Channel(Name, "Invalid friend information found, skipping entry");
					continue;
				}
				
				ZLiveId currentZid = null;
				
				// The zid is tried as a number first and used as text only if that gives 0; an
				// entry with neither is skipped. A zid repeated in the reply keeps its last entry
				// in both maps.
				long zid = friendDict.GetLong(ZidKey, 0);
				string zidString = friendDict.GetString(ZidKey, string.Empty);
				if (zid != 0) {
					currentZid = new ZLiveId(zid);
				}
				else if (zidString != string.Empty){
					currentZid = new ZLiveId(zidString);
				}
				if (currentZid == null) {
					Singleton<Log>.instance.Channel(Name, "Friend has null zid, skipping entry");
					continue;
				}
									
				BaseFriendListData baseFriendData = new BaseFriendListData(friendDict);
				string snidUidString = SnidUid.CreateSnidUidString(baseFriendData.Snid, baseFriendData.Uid);
				tempSnidUidToZidMap[snidUidString] = currentZid.ToString();
				
				FriendContainer currentFriendData = new FriendContainer(currentZid);
				currentFriendData.baseFriendData = baseFriendData;
				if (friendDict.GetBool(IsPokerInstalledKey, false)) {
					currentFriendData.pokerFriendData = new PokerFriendListData(friendDict);
				}
				
				tempFriendsByZid[currentZid.ToString()] = currentFriendData;
			}
			
			this.friendsByZid = tempFriendsByZid;
			snidUidToZidMap = tempSnidUidToZidMap;
			// Must follow the swap, because it reads the new list through the friends property.
			BuildPokerFriendsList();
			
			// Every parse is saved, including one replayed from the cache, which is why
			// RestoreFromDiskCache puts its old expiry back afterwards.
			SaveToDiskCache(response);
			
			if (FriendListUpdated != null) {
				FriendListUpdated(this);
			}
		}
		
		void BuildPokerFriendsList()
		{
			pokerFriends = new List<FriendContainer>();
			foreach (FriendContainer friend in friends.Values) {
				if (friend.pokerFriendData != null) {
					pokerFriends.Add(friend);
				}
			}
		}
		

		/// <summary>
		/// Sends the removal only for a known friend whose poker data marks them as a buddy;
		/// otherwise it only logs a warning.
		/// </summary>
		public void RemovePokerBuddy(Snid buddySnid, Uid buddyUid)
		{
			FriendContainer friend = GetFriend(buddySnid, buddyUid);
			if (friend == null) {
				Singleton<Log>.instance.Warning ("FriendListFeature.RemovePokerBuddy: No friend info available for zid={0}:{1}", buddySnid, buddyUid);
				return;
			}
			PokerFriendListData pokerData = friend.pokerFriendData;
			if (pokerData == null || !pokerData.isBuddy) {
				Singleton<Log>.instance.Warning ("FriendListFeature.RemovePokerBuddy: Not a poker buddy zid={0}:{1}", buddySnid, buddyUid);
				return;
			}

			var request = new RemovePokerBuddyRequest(buddySnid, buddyUid);
			
			// The lambda passed to Send accepts a reply only if it succeeded and has a removed
			// entry. Whether the removal worked is read from that entry's value in
			// HandleRemoveBuddyResponse.
			request.Send(response =>
				response.success && response.responseData.Contains("removed"),
				HandleRemoveBuddyResponse);
		}
		
		private void HandleRemoveBuddyResponse (AjaxResponse response)
		{								
			// The response success and code will still be successful even if the actual removal failed (network still up), 
			// so check the response to see if the buddy was removed.
			if (!response.responseData.GetBool("removed", false)) {
				Singleton<Log>.instance.Warning ("RemoveBuddyRequest: buddy removal failed.");
			}
			
			// The list is reloaded whether or not the removal worked, so local data follows the
			// server.
			RefreshFeature();
		}
		
		public bool IsFriend(ZLiveId zid)
		{
			if (zid == null) {
				Singleton<Log>.instance.Warning ("Zid is null while trying to check IsFriend in FriendListFeature");
				return false;
			}
			return IsFriend(zid.ToString());
		}
		
		public bool IsFriend(Snid snid, Uid uid)
		{
			string zidString = GetZidFromSnidUid(snid, uid);
			if (zidString != string.Empty) {
				return IsFriend(zidString);
			}
			return false;
		}
		
		public bool IsFriend(string zidString)
		{
			return friendsByZid.ContainsKey(zidString);
		}
		
		public FriendContainer GetFriend(ZLiveId zid)
		{
			if (zid == null) {
				Singleton<Log>.instance.Warning ("Zid is null while trying to get friend in FriendListFeature");
				return null;
			}
			return GetFriend(zid.ToString());
		}
		
		public FriendContainer GetFriend(Snid snid, Uid uid)
		{
			if (snid == null || uid == null) {
				Singleton<Log>.instance.Warning ("Snid or uid is null while trying to get friend in FriendListFeature");
				return null;
			}
			string zidString = GetZidFromSnidUid(snid, uid);
			if (zidString != string.Empty) {
				return GetFriend(zidString);
			}
			return null;
		}
		
		public FriendContainer GetFriend(string zidString)
		{
			if (string.IsNullOrEmpty(zidString)) {
				Singleton<Log>.instance.Warning ("Zid string is null or empty while trying to get friend in FriendListFeature");
				return null;
			}
			if (IsFriend(zidString)) {
				return friendsByZid[zidString];
			}
			return null;
		}
		
		string GetZidFromSnidUid(Snid snid, Uid uid)
		{
			if (snid == null || uid == null) {
				return string.Empty;
			}
			
			// A lookup with snid 29 is done as SNID.Snapi, so it finds friends stored under
			// SNID.Snapi.
			if (snid.snid == 29) {
				snid = new Snid(SNID.Snapi);
			}
			
			string snidUidString = SnidUid.CreateSnidUidString(snid, uid);
			
			if (snidUidToZidMap.ContainsKey(snidUidString)) {
				return snidUidToZidMap[snidUidString];
			}
			
			// An empty string means no match; the IsFriend and GetFriend overloads test for it.
			return string.Empty;
		}
		
		public int numFriends {
			get {
				if (friendsByZid != null) {
					return friendsByZid.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// A live view of the current dictionary's keys. Once InitFriendList swaps in a new
		/// dictionary, a view taken earlier still shows the old friends.
		/// </summary>
		public Dictionary<string, FriendContainer>.KeyCollection friendZids {
			get {
				if (friendsByZid != null) {
					return friendsByZid.Keys;
				}
				return null;
			}
		}
		
		public Dictionary<string, FriendContainer> friends {
			get {
				return friendsByZid;
			}
		}
		
		public List<FriendContainer> friendsWithPokerData {
			get {
				return pokerFriends;
			}
		}
		
		public Dictionary<string, double> buddyBannerTimestamp {
			get {
				return internalBuddyBannerTimeout;
			}
		}
		
		public double buddyBannerGlobalTimestamp {
			get {
				return internalBuddyBannerGlobalTimeout;
			}			
			set {
				internalBuddyBannerGlobalTimeout = value;
			}
		}
		
		protected override void Dispose (bool disposing)
		{
			// Drops FriendListUpdated listeners and both logout handlers before the base clears
			// initialization callbacks and pending next-frame calls.
			FriendListUpdated = null;
			User user = CasinoApp.instance.user;
			if (user != null) {
				user.logout -= ResetCacheKey;
				user.logout -= ResetCacheTimeExpireKey;
			}
			base.Dispose (disposing);
		}
	}
}
