/*
 * Picks friends from a property data source one at a time for a one-click live-join card, rotating
 * through them by when each was last selected. The PlayMaker FSM is sent an event on every source
 * change. RequestNextPlayerInfo selects and caches a friend, BroadcastPlayerInfo pushes that
 * friend's data into a target object tree, and NotifyFirstContentDisplay tells the card to show.
 * GoToFeaturedContent joins the cached friend's room, or opens a friends popup when no friend is
 * cached.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;
using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	public class OneClickLiveJoinContentManager : Behavior
	{
		public delegate void ReadyToDisplayContentHandler();

		[SerializeField] private DynamicPropertyDataSource dataSource;
		[SerializeField] private PlayMakerFSM fsm;

		private CheckableDictionary currentPlayerInfo;
		private string currentPlayerZid;
		private string currentPlayerSnuid;
		private bool isPlayerPresenceCached;
		private int cachedServerId;
		private int cachedRoomId;
		private GameObject currentGameObject;
		private GameObject activePopup;

		/// <summary>
		/// Stores the last selection time for each zid. Entries are never removed, so a friend who
		/// reappears in the source keeps the old time.
		/// </summary>
		private Dictionary<string, DateTime> playersSeenMap = new Dictionary<string, DateTime>();

		public event ReadyToDisplayContentHandler ReadyToDisplayContent;

		private void Awake()
		{
			AssertTrue(dataSource != null, "dynamic property data source is not set");
			AssertTrue(fsm != null, "fsm is not set");
		}

		private void Start()
		{
			dataSource.dataSourceInitialized += OnDataSourceUpdated;
			dataSource.dataSourceRefreshed += OnDataSourceUpdated;
			CasinoApp.instance.features.Request<LiveJoinFeature>(false);
		}

		private void OnDestroy()
		{
			dataSource.dataSourceInitialized -= OnDataSourceUpdated;
			dataSource.dataSourceRefreshed -= OnDataSourceUpdated;
		}

		public bool RequestNextPlayerInfo() //returns false if no more player infos to iterate over
		{
			CheckableDictionary newPlayerInfo = SelectNewPlayerInfo();
			if (newPlayerInfo == null)
			{
				// Also false when every listed entry lacks a zid or is the current player.
				return false;
			}

			// A chosen entry that fails validation still returns false here, even though it has
			// been marked as seen.
			return CacheSelectedPlayerInfo(newPlayerInfo);
		}

		public void BroadcastPlayerInfo(GameObject target) //broadcast player info to self and target's children
		{
			if (target == null)
			{
				Singleton<Log>.instance.Error("Attempting to broadcast info update to null target");
				return;
			}
			currentGameObject = target;
			// Both calls pass DontRequireReceiver, so objects without an UpdateFromDictionary
			// method raise no error.
			target.SendMessage("UpdateFromDictionary", currentPlayerInfo, SendMessageOptions.DontRequireReceiver);
			target.BroadcastMessage("UpdateFromDictionary", currentPlayerInfo, SendMessageOptions.DontRequireReceiver);
		}

		public void NotifyFirstContentDisplay()
		{
			if (ReadyToDisplayContent != null)
			{
				ReadyToDisplayContent();
			}
		}

		public bool GoToFeaturedContent()
		{
			// With no cached friend, the first press opens the social hub or the friend presence
			// popup, chosen by a lever, and reports a click. While that popup still exists, later
			// presses do nothing.
			if (currentPlayerInfo == null && activePopup == null)
			{
				bool socialHubLeverOn = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.UseSocialHub", false);
				string popupName = socialHubLeverOn ? "SocialHubPopup" : "FriendPresencePopup";

				Singleton<PopupFactory>.instance.CreatePopup(popupName, friendPopup => { activePopup = friendPopup; }, false);

				TrackLiveJoinClick("1", "social_hub");
				return false;
			}
			else
			{
				if (currentPlayerInfo == null)
				{
					return false;
				}

				LiveJoinFeature liveJoinFeature = CasinoApp.instance.features.GetCached<LiveJoinFeature>("LiveJoinFeature");

				bool liveJoinCommenced = false;
				if (liveJoinFeature != null)
				{
					// Tracking runs whether or not JoinFriend starts the join. The target uid is
					// left null when the entry's uid object is missing or isn't a Uid.
					liveJoinCommenced = liveJoinFeature.JoinFriend(currentPlayerSnuid, cachedServerId, cachedRoomId);

					string targetUid = null;
					Uid uid;
					uid = currentPlayerInfo.GetObject("uid") as Uid;

					if(uid != null)
					{
						targetUid = uid.ToString();
					}
					TrackLiveJoinClick(targetUid, "buddy");
				}

				return liveJoinCommenced;
			}
		}

		private void TrackLiveJoinClick(string uid, string target)
		{
			Singleton<ZTrackPhpWrapper>.instance.AppendSocialWithVerb(
				"livejoin", 										//Verb
				uid,												//publishing_id
				null,												//affiliate_id	
				null,												//email	
				"lobby",											//kingdom	
				"1click",											//phylum	
				null,												//class	
				null,												//family	
				null,												//genus	
				target,												//source	
				ZTrackPhpWrapper.DefaultTimestamp
			);
		}

		private CheckableDictionary SelectNewPlayerInfo() //select by criteria and skipping seen...
		{
			CheckableDictionary newPlayerInfo = null;
			// Returns the first entry that was never selected; if every entry was selected before,
			// it returns the one selected longest ago. For example, with A selected at t=5, B at
			// t=2 and C never selected, C is chosen. Without C, B is chosen, unless B is the
			// current player, in which case A is chosen.
			DateTime earliestTimeSeen = DateTime.MaxValue;

			int cellCount = dataSource.GetCellCount();
			for (int i = 0; i < cellCount; i++)
			{
				CheckableDictionary playerInfo = dataSource.GetTableCellDataAtIndex(i);
				string zid = playerInfo.GetString("zid", string.Empty);
				if (String.IsNullOrEmpty(zid) || zid == currentPlayerZid)
				{
					continue;
				}

				DateTime updatedPlayerTimeSeen = DateTime.MaxValue;
				if (playersSeenMap.TryGetValue(zid, out updatedPlayerTimeSeen))
				{
					if (updatedPlayerTimeSeen < earliestTimeSeen)
					{
						newPlayerInfo = playerInfo;
						earliestTimeSeen = updatedPlayerTimeSeen;
					}
				}
				else
				{
					newPlayerInfo = playerInfo;
					break;
				}
			}

			return newPlayerInfo;
		}

		private void OnDataSourceUpdated(Wellezo.Casino.Unity.UI.DynamicViewDataSource dataSource)
		{
			fsm.SendEvent("DataSourceUpdated");
			// Reads the current friend again from the refreshed source so that the displayed
			// object gets the new data. Nothing happens until BroadcastPlayerInfo has set a
			// target.
			UpdateCurrentPlayerInfo();
		}

		private void UpdateCurrentPlayerInfo()
		{
			if (currentGameObject == null)
			{
				return;
			}

			int cellCount = dataSource.GetCellCount();
			for (int i = 0; i < cellCount; i++)
			{
				CheckableDictionary playerInfo = dataSource.GetTableCellDataAtIndex(i);

				string zid = playerInfo.GetString("zid", string.Empty);
				if (zid.Equals(currentPlayerZid))
				{
					if (CacheSelectedPlayerInfo(playerInfo))
					{
						BroadcastPlayerInfo(currentGameObject);
					}
					break;
				}
			}
		}

		private bool CacheSelectedPlayerInfo(CheckableDictionary playerInfo)
		{
			if (playerInfo == null)
			{
				Singleton<Log>.instance.Warning("Ignoring attempt to cache null player info");
				return false;
			}

			string zid = playerInfo.GetString("zid", string.Empty);
			if (zid == string.Empty)
			{
				Singleton<Log>.instance.Warning("Ignoring attempt to cache player info with missing zid");
				return false;
			}

			// The time is recorded before the remaining checks, so an entry missing serverId,
			// roomId or SnUid is still moved back in the rotation.
			playersSeenMap[zid] = DateTime.Now;

			int serverId = playerInfo.GetInt("serverId", -1);
			if (serverId == -1)
			{
				Singleton<Log>.instance.Warning("Ignoring attempt to cache player info with missing serverId");
				return false;
			}

			int roomId = playerInfo.GetInt("roomId", -1);
			if (roomId == -1)
			{
				Singleton<Log>.instance.Warning("Ignoring attempt to cache player info with missing roomid");
				return false;
			}

			string snuid = playerInfo.GetString("SnUid", string.Empty);
			if (snuid == string.Empty)
			{
				Singleton<Log>.instance.Warning("Ignoring attempt to cache player info with bad snuid");
				return false;
			}

			// These fields change together only after all checks pass, so a rejected entry leaves
			// the previous friend cached.
			currentPlayerInfo = playerInfo;
			currentPlayerZid = zid;
			currentPlayerSnuid = snuid;
			cachedServerId = serverId;
			cachedRoomId = roomId;

			return true;
		}
	}
}
