using System;
using System.Collections.Generic;

using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Social.Feature
{
	/// <summary>
	/// Manages "enter" and "exit" subscription intents as different parts of the app request player presence subscription info.
	/// Subscriptions are heavy for smartfox and the ecosystem in general, so developers should only acquire this when necessary.
	/// If you acquired this feature to get text for a friend's icon that had already loaded
	/// when the buddylist opened (but was since closed), keep in mind that you may miss presence
	/// updates while the buddylist is closed, because you were no longer subscribed.
	/// Consider using the lobby FriendListFeature if you are unconcerned about keeping real-time data.
	/// This feature serves as a manager for multiple subscription contexts that will sum together
	/// to get real-time player presence updates for friends (either Wellezo or Facebook) on the buddylist,
	/// when they are engaged in one-click live joins and the button is waiting for clicks,
	/// or always (to support sync hangouts). It also listens to the wellezo friend feature, and will
	/// update subscriptions for that list as it changes.
	/// You can acquire the feature yourself, and may prefer to do so for game-related logic but
	/// if you just need data as you traverse UI states, consider using the PlayerPresenceSubscriptionContext script
	/// and add to your GameObject that needs data.
	/// </summary>
	[CasinoFeature(Name)]
	public class PlayerPresenceSubscriptionFeature : FeatureFramework.Feature
	{
		public const string Name = "feature.UnifiedClient.PlayerPresenceSubscriptionFeature";
		private const string SubscriptionLeverAlways = "feature.UnifiedClient.PreferPlayerPresenceAlways";
		private const string SubscriptionLeverBuddyList = "feature.UnifiedClient.PreferPlayerPresence";
		private const string SubscriptionLeverOneClickLiveJoin = "feature.UnifiedClient.PreferPlayerPresenceOneClickLiveJoin";
		private const string SubscriptionLeverBuddyListButton = "feature.UnifiedClient.PreferPlayerPresenceBuddyListButton";

		/// <summary>
		/// Use this to tell the Feature #manager what context you need presence information for.
		/// Note that new "enter" messages do not have meaning until there is an "exit" for all
		/// other contexts. This lets the feature figure out needed subscriptions.
		/// </summary>
		public enum SubscriptionContext
		{
			Always = 0, // used for syncs during games - built in BrandUI or lockstep where friends may not be on your app
			BuddyList, // for general interest
			OneClickLiveJoin, // for buttons to join live tournaments without knowing the schedule targets
			BuddyListButton,  // convenience type for the dynamic 1CLJ button on buddy list; not always equal to or derived from BuddyList + OneClickLiveJoin
		}

		public event PlayerPresenceFeature.PlayerPresenceReceivedHandler PlayerPresenceUpdated;

		private HashSet<string> subscribedPlayerPresenceSnuids = new HashSet<string>();
		/// <summary>
		/// Duplicates are allowed, so each enter adds one entry and each exit removes one. Presence
		/// stays on while any entry remains.
		/// </summary>
		private List<SubscriptionContext> activeSubscriptionContexts = new List<SubscriptionContext>();
		private ICancelable friendListFeatureRequest = EmptyCancelable.Instance;
		private ICancelable playerPresenceFeatureRequest = EmptyCancelable.Instance;

		protected override void Init()
		{
			playerPresenceFeatureRequest = CasinoApp.instance.features.Request<PlayerPresenceFeature>(OnPlayerPresenceFeatureLoaded, OnFeatureFailed);
		}

		protected override void Dispose(bool disposing)
		{
			playerPresenceFeatureRequest.Cancel();
			friendListFeatureRequest.Cancel();
			FriendListFeature existingFriendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
			if(existingFriendList != null)
			{
				existingFriendList.FriendListUpdated -= OnFriendListUpdated;
			}

			UnsubscribeFromAll();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Use this to alert the feature of player presence subscription intent. You can also
		/// expect to receive the PlayerPresenceUpdated event, and if that context was allowed a subscription,
		/// you should start receiving player presence updates shortly after the call.
		/// A successful enter call is indicated by returning true, while the lack of lever support will have you
		/// returning false.
		/// </summary>
		public bool EnterSubscriptionContext(SubscriptionContext context)
		{
			// Read before the add so that only the change from zero to one context builds the
			// friend subscriptions.
			bool wereContextsActive = activeSubscriptionContexts.Count > 0;

			switch(context)
			{
				case SubscriptionContext.Always:
					// Not checked against a lever here; OnFriendListFeatureLoaded checks the
					// Always lever before entering.
					activeSubscriptionContexts.Add(context);
					break;
				case SubscriptionContext.BuddyList:
					if(CasinoApp.instance.levers.Get<bool>(SubscriptionLeverBuddyList, false))
					{
						activeSubscriptionContexts.Add(context);
					}
					break;
				case SubscriptionContext.OneClickLiveJoin:
					if(CasinoApp.instance.levers.Get<bool>(SubscriptionLeverOneClickLiveJoin, false))
					{
						activeSubscriptionContexts.Add(context);
					}
					break;
				case SubscriptionContext.BuddyListButton:
					if(CasinoApp.instance.levers.Get<bool>(SubscriptionLeverBuddyListButton, false))
					{
						activeSubscriptionContexts.Add(context);
					}
					break;
				default:
					Singleton<Log>.instance.Error("Unhandled subscription context, no new subscriptions will be added");
					break;
			}

			if(!wereContextsActive && activeSubscriptionContexts.Count > 0)
			{
				// we went from zero active subscriptions to 1, so configure subscriptions now
				UpdateSubscriptionsForFriendsList();
			}
			// True while Always is active, even if this context was not added. A later exit for
			// that context then removes nothing.
			return activeSubscriptionContexts.Contains(SubscriptionContext.Always) || activeSubscriptionContexts.Contains(context);
		}

		/// <summary>
		/// Use this to alert the feature of player presence subscription intent, where your data is no longer as relevant.
		/// Make sure that you only call ExitSubscriptionContext when you have had an EnterSubscriptionContext call granted in the past.
		/// </summary>
		public void ExitSubscriptionContext(SubscriptionContext context)
		{
			// List.Remove drops only the first match and returns false if the context was never
			// added.
			bool existingSubscription = activeSubscriptionContexts.Remove(context);
			if(existingSubscription && activeSubscriptionContexts.Count == 0)
			{
				UnsubscribeFromAll();
			}
		}

		#region Feature Request Handlers
		private void OnPlayerPresenceFeatureLoaded(PlayerPresenceFeature friendPresenceFeature)
		{
			// The friend list is requested only after the presence feature loads, so both are
			// cached when the Always context builds subscriptions.
			friendListFeatureRequest = CasinoApp.instance.features.Request<FriendListFeature>(OnFriendListFeatureLoaded, OnFeatureFailed);
		}

		private void OnFriendListFeatureLoaded(FriendListFeature friendListFeature)
		{
			if(CasinoApp.instance.levers.Get<bool>(SubscriptionLeverAlways, false))
			{
				// Entered before the update hook and FinishInitialization, so the first
				// subscription pass runs with both features cached.
				EnterSubscriptionContext(SubscriptionContext.Always);
			}

			friendListFeature.FriendListUpdated += OnFriendListUpdated;
			FinishInitialization(true);
		}

		private void OnFeatureFailed()
		{
			// Shared by both requests: either one failing ends initialization unsuccessfully.
			FinishInitialization(false);
		}

		private void OnFriendListUpdated(FriendListFeature feature)
		{
			// Friend list changes are ignored while no context is active; the next change from
			// zero to one context rebuilds from the current list.
			if(activeSubscriptionContexts.Count > 0)
			{
				UpdateSubscriptionsForFriendsList();
			}
		}
		#endregion

		/// <summary>
		/// Diffs the friend list against current subscriptions. With {A,B} subscribed and friends
		/// {B,C}, A is unsubscribed, C is subscribed, and B is left alone. If either feature is not
		/// cached, nothing changes.
		/// </summary>
		private void UpdateSubscriptionsForFriendsList()
		{
			FriendListFeature friendListFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();
			PlayerPresenceFeature friendPresenceFeature = CasinoApp.instance.features.GetCached<PlayerPresenceFeature>();
			if(friendListFeature == null || friendPresenceFeature == null)
			{
				return;
			}

			List<FriendContainer> friendsWithPokerData = friendListFeature.friendsWithPokerData;
			HashSet<string> currentPlayerIds = new HashSet<string>();
			for(int idx = 0, count = friendsWithPokerData.Count; idx < count; idx++)
			{
				BaseFriendListData data = friendsWithPokerData[idx].baseFriendData;
				string playerId = SnidUid.CreateSnidUidString(data.Snid, data.Uid);
				currentPlayerIds.Add(playerId);
			}

			// Collected first because the set cannot change while it is being enumerated.
			List<string> playersToUnsubscribe = new List<string>();
			HashSet<string>.Enumerator subscriberIt = subscribedPlayerPresenceSnuids.GetEnumerator();
			while(subscriberIt.MoveNext())
			{
				string existingSubscriberId = subscriberIt.Current;
				if(!currentPlayerIds.Contains(existingSubscriberId))
				{
					playersToUnsubscribe.Add(existingSubscriberId);
				}
			}

			for(int idx = 0, count = playersToUnsubscribe.Count; idx < count; idx++)
			{
				subscribedPlayerPresenceSnuids.Remove(playersToUnsubscribe[idx]);
				// The same delegate is passed for every snuid, so PlayerPresenceFeature can remove
				// exactly this feature's callback.
				friendPresenceFeature.UnsubscribeFromPlayer(playersToUnsubscribe[idx], OnPlayerPresenceChanged);
			}

			subscriberIt = currentPlayerIds.GetEnumerator();
			while(subscriberIt.MoveNext())
			{
				if(!subscribedPlayerPresenceSnuids.Contains(subscriberIt.Current))
				{
					subscribedPlayerPresenceSnuids.Add(subscriberIt.Current);
					friendPresenceFeature.SubscribeToPlayer(subscriberIt.Current, OnPlayerPresenceChanged);
				}
			}
		}

		private void OnPlayerPresenceChanged(PlayerPresence playerPresence)
		{
			if(PlayerPresenceUpdated != null)
			{
				PlayerPresenceUpdated(playerPresence);
			}
		}

		private void UnsubscribeFromAll()
		{
			PlayerPresenceFeature playerPresenceFeature = CasinoApp.instance.features.GetCached<PlayerPresenceFeature>();
			if(playerPresenceFeature == null)
			{
				// The snuid set is kept, so the next diff still sees those players as subscribed.
				return;
			}

			HashSet<string>.Enumerator it = subscribedPlayerPresenceSnuids.GetEnumerator();
			while(it.MoveNext())
			{
				playerPresenceFeature.UnsubscribeFromPlayer(it.Current, OnPlayerPresenceChanged);
			}
			// Cleared after the loop because each unsubscribe needs its snuid while the set is
			// being walked.
			subscribedPlayerPresenceSnuids.Clear();
		}
	}
}
