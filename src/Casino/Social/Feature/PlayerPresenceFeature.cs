/*
 * Tracks which players' presence the client wants from the SmartFox server and delivers their
 * presence updates to callbacks. Callers register per-snuid handlers through SubscribeToPlayer and
 * UnsubscribeFromPlayer. Each change is queued, and the first change in a batch schedules
 * UpdateSubscriptionsOnServer 250 ms later, which sends one subscribe and one unsubscribe packet
 * for everything queued. Incoming playerPresenceUpdate packets are cached per snuid and passed to
 * the registered handlers. The response handlers follow the active session, and after a login the
 * next joinOK resends subscriptions for every registered snuid.
 */
using System;
using System.Collections.Generic;

using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Social.Feature
{
	[CasinoFeature(Name)]
	public class PlayerPresenceFeature : InstantFeature
	{
		public const string Name = "feature.UnifiedClient.PlayerPresenceFeature";
		public const string Channel = "PlayerPresenceFeature";

		public delegate void PlayerPresenceReceivedHandler(PlayerPresence presence);

		private const long BatchTimeMilliseconds = 250; // how long we wait after adding/removing presence subscriptions before updating the server
		private const int LobbyRoomId = 1;
		/// <summary>
		/// Maps each snuid to a multicast handler. An entry whose handler has become null is
		/// waiting for an unsubscribe on the next flush, and that flush then deletes the entry.
		/// </summary>
		private Dictionary<string, PlayerPresenceReceivedHandler> callbackRegistry;
		/// <summary>
		/// True while a flush is scheduled and has not yet run, so further changes in the same
		/// window join that batch instead of scheduling another.
		/// </summary>
		private bool batchInvokeCalled;
		/// <summary>
		/// Set by a login and consumed by the next joinOK, so resubscription happens once per login
		/// rather than on every room join.
		/// </summary>
		private bool resubscribeOnNextJoinOK = false;

		private Dictionary<string, PlayerPresence> lastPresenceUpdateBySnuid = new Dictionary<string, PlayerPresence>();
		/// <summary>
		/// Holds the snuids added since the last flush. Among entries that still have handlers,
		/// only these go into the subscribe packet, so players already subscribed are not sent
		/// again.
		/// </summary>
		private HashSet<string> playersToSubscribe = new HashSet<string>();

		public PlayerPresenceFeature()
		{
			callbackRegistry = new Dictionary<string, PlayerPresenceReceivedHandler>();
			AddSessionHandlers();
		}

		protected override void Dispose(bool disposing)
		{
			RemoveSessionHandlers();
			callbackRegistry.Clear();
			playersToSubscribe.Clear();

			SmartfoxSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if(session != null)
			{
				// Asks the server to drop every presence subscription for this client, using the
				// same lobby flag the other packets carry.
				session.SendMessage(new PlayerPresenceUnsubscribeAll(session.roomId == LobbyRoomId));
			}

			// Drops delayed calls queued with this instance as requester, such as a pending flush
			// that would otherwise run after disposal.
			CasinoUtility.CancelInvokeByRequester(this);
			base.Dispose(disposing);
		}

		public void SubscribeToPlayer(string snuid, PlayerPresenceReceivedHandler callback)
		{
			Singleton<Log>.instance.Channel(Channel, "Adding subscriber for snuid={0}", snuid);
			if(!callbackRegistry.ContainsKey(snuid))
			{
				callbackRegistry.Add(snuid, null);
			}
			// Combining with the null placeholder yields the callback itself. Adding the same
			// callback twice makes it fire twice, and clearing it then takes two unsubscribes.
			callbackRegistry[snuid] += callback;

			playersToSubscribe.Add(snuid);
			// For example, subscribing "a" at 0 ms schedules a flush at 250 ms. Subscribing "b" at
			// 100 ms only adds to the set, and the single flush sends both.
			if(!batchInvokeCalled)
			{
				Singleton<Log>.instance.Channel(Channel, "First subscription in current batch, initiating invoke");
				batchInvokeCalled = true;
				CasinoUtility.InvokeAfterDelay(this, BatchTimeMilliseconds, UpdateSubscriptionsOnServer);
			}
		}

		public void UnsubscribeFromPlayer(string snuid, PlayerPresenceReceivedHandler callback)
		{
			if(!callbackRegistry.ContainsKey(snuid))
			{
				Singleton<Log>.instance.Channel(Channel, "Unsubscribe called for snuid={0}, but there are no current subscriptions for that snuid", snuid);
				return;
			}

			Singleton<Log>.instance.Channel(Channel, "Removing subscriber for snuid={0}", snuid);
			callbackRegistry[snuid] -= callback;
			// Removing the last delegate leaves null, which marks the entry for the unsubscribe
			// packet. Removing a callback that was never added leaves the handler unchanged.
			if(callbackRegistry[snuid] != null)
			{
				// there remain other subscribers, not yet ready to unsubscribe from updates
				return;
			}

			// The entry stays in the registry with a null handler until the flush, so presence
			// packets still arriving for it are cached but not delivered.
			playersToSubscribe.Remove(snuid);
			if(!batchInvokeCalled)
			{
				Singleton<Log>.instance.Channel(Channel, "First unsubscription in current batch, initiating invoke");
				batchInvokeCalled = true;
				CasinoUtility.InvokeAfterDelay(this, BatchTimeMilliseconds, UpdateSubscriptionsOnServer);
			}
		}

		public List<string> GetKnownPresenceSnuids()
		{
			// Returns a copy, so callers can keep or change it without affecting the cache.
			return new List<string>(lastPresenceUpdateBySnuid.Keys);
		}

		public PlayerPresence GetLastKnownPresenceOfPlayer(string snuid)
		{
			if(!lastPresenceUpdateBySnuid.ContainsKey(snuid))
			{
				return null;
			}

			return lastPresenceUpdateBySnuid[snuid];
		}

		#region Handlers for smartfox connection
		private void OnSmartfoxNewSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			// Moves the response handlers and the login listener from the replaced session to the
			// new one; either session may be null.
			RemoveSupportedCommandsForSession(oldSession);
			AddSupportedCommandsForSession(newSession);
		}

		private void OnSessionLoginSuccessful()
		{
			resubscribeOnNextJoinOK = true;
		}

		private void SessionChangedResubscribeHandler(string command, ISmartFoxPacket packet)
		{
			SmartfoxSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if(session == null || !resubscribeOnNextJoinOK)
			{
				return;
			}

			// Resends every registered snuid in one subscribe packet. The flag is cleared even
			// when there is nothing to send.
			if(callbackRegistry.Count > 0)
			{
				bool isLobby = session.roomId == LobbyRoomId;
				PlayerPresenceSubscribe resubscribeCommand = new PlayerPresenceSubscribe(isLobby);
				foreach(string snuid in callbackRegistry.Keys)
				{
					resubscribeCommand.AddPlayerId(snuid);
				}

				session.SendMessage(resubscribeCommand);
			}
			resubscribeOnNextJoinOK = false;
		}
		#endregion

		#region SmartfoxSession Handlers
		private void AddSessionHandlers()
		{
			AddSupportedCommandsForSession(Singleton<SmartfoxConnectionManager>.instance.activeSession);
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession += OnSmartfoxNewSession;
		}

		private void AddSupportedCommandsForSession(SmartfoxSession session)
		{
			if(session == null)
			{
				return;
			}

			session.AddResponseHandler("playerPresenceUpdate", OnPlayerPresenceReceived);
			session.AddResponseHandler("joinOK", SessionChangedResubscribeHandler);
			session.loggedIn += OnSessionLoginSuccessful;
		}

		private void RemoveSessionHandlers()
		{
			RemoveSupportedCommandsForSession(Singleton<SmartfoxConnectionManager>.instance.activeSession);
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= OnSmartfoxNewSession;
		}

		private void RemoveSupportedCommandsForSession(SmartfoxSession session)
		{
			if(session == null)
			{
				return;
			}

			session.loggedIn -= OnSessionLoginSuccessful;
			session.RemoveResponseHandler("playerPresenceUpdate", OnPlayerPresenceReceived);
			session.RemoveResponseHandler("joinOK", SessionChangedResubscribeHandler);
		}
		#endregion

		#region Subscription Feature Callbacks
		private void OnPlayerPresenceReceived(string commandName, ISmartFoxPacket packet)
		{
			PlayerPresenceUpdate presenceUpdate = packet as PlayerPresenceUpdate;
			if(commandName != "playerPresenceUpdate" || presenceUpdate == null)
			{
				Singleton<Log>.instance.Error("PlayerPresenceFeature.OnPlayerPresenceReceived: receiving commandName={0} when expecting PlayerPresenceUpdate response packet", commandName);
				return;
			}

			if(presenceUpdate.playerPresences == null)
			{
				Singleton<Log>.instance.Error("PlayerPresenceFeature.OnPlayerPresenceReceived: response has invalid playerPresence field");
				return;
			}

			// Updates are cached and collected first, then delivered in a second pass, so every
			// cache entry from the packet is in place before any handler runs.
			List<PlayerPresence> presences = new List<PlayerPresence>();
			for(int idx = 0, count = presenceUpdate.playerPresences.Count; idx < count; idx++)
			{
				PlayerPresence presence = presenceUpdate.playerPresences[idx];
				// Presences for snuids without a registry entry are logged and are neither cached
				// nor delivered.
				if(!callbackRegistry.ContainsKey(presence.zid))
				{
					Singleton<Log>.instance.Warning("PlayerPresenceFeature.OnPlayerPresenceReceived: received presence data={0} without listeners.", presence);
					continue;
				}

				lastPresenceUpdateBySnuid[presence.zid] = presence;
				presences.Add(presence);
			}

			for(int idx = 0, count = presences.Count; idx < count; idx++)
			{
				PlayerPresence presence = presences[idx];
				// Entries emptied by an unsubscribe that is waiting for the flush hold null and
				// are skipped here.
				PlayerPresenceReceivedHandler handler = callbackRegistry[presence.zid];
				if(handler != null)
				{
					handler(presence);
				}
			}
		}
		#endregion

		private void UpdateSubscriptionsOnServer()
		{
			SmartfoxSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if(session == null)
			{
				// With no session, the queued changes stay as they are and the next change schedules a new flush.
				batchInvokeCalled = false;
				return;
			}

			bool isLobby = session.roomId == LobbyRoomId;
			PlayerPresenceSubscribe subscribePacket = new PlayerPresenceSubscribe(isLobby);
			PlayerPresenceUnsubscribe unsubscribePacket = new PlayerPresenceUnsubscribe(isLobby);
			List<string> zidsSubscribedTo = new List<string>();
			bool subscribing = false;
			bool unsubscribing = false;
			// An entry with a null handler goes into the unsubscribe packet and is deleted
			// afterwards. An entry with handlers is sent only if it was queued since the last
			// flush.
			foreach(string snuid in callbackRegistry.Keys)
			{
				if(callbackRegistry[snuid] == null)
				{
					zidsSubscribedTo.Add(snuid);
					unsubscribePacket.AddPlayerId(snuid);
					unsubscribing = true;
				}
				else if(playersToSubscribe.Contains(snuid))
				{
					subscribePacket.AddPlayerId(snuid);
					subscribing = true;
				}
			}

			Singleton<Log>.instance.Channel(Channel, "Sending Subscription updates to smartfox.");
			if(subscribing)
			{
				session.SendMessage(subscribePacket);
			}
			if(unsubscribing)
			{
				session.SendMessage(unsubscribePacket);
			}

			// clean up callbacks that are no longer subscribed to
			foreach(string snuid in zidsSubscribedTo)
			{
				callbackRegistry.Remove(snuid);
			}

			// Resetting both lets the next change start a new batch.
			playersToSubscribe.Clear();
			batchInvokeCalled = false;
		}
	}
}
