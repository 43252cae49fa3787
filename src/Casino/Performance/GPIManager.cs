/*
 * Times the phases of startup, login, server connection, asset and feature loading, and screen
 * changes by pairing Begin and End calls for each event id. Each pair is handed to
 * EventPerformanceTracker, and EventPerformanceZTrackReporter attaches a payload of game state,
 * user economy, family and success or failure genus. Initialize must run first: every public On
 * method logs an error and does nothing while the instance is uninitialized or disabled. The
 * inFlightEvents set ignores a Begin whose id is already open and an End whose id was never
 * opened. Game state captured at a Begin is kept in fields until the matching End reads and clears
 * it.
 */
#define CASINO_LOG

using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Casino.Auth;

namespace Wellezo.Casino.Performance
{
	/// <summary>
	/// Shared state lives here between paired calls: the open event ids, per-name game states and
	/// the launch time offset. Dispose tears down the tracker and reporter singletons.
	/// </summary>
	public class GPIManager : Singleton<GPIManager>, IDisposable
	{
		#region Static public members

		/// <summary>
		/// Event names used to build EventId values. AssetBundle, FeatureInit, ScreenTransition and
		/// LoadingScreen are paired with a second string, so several of each can be open at once.
		/// </summary>
		public const string EventEngineInit = "EngineInit";
		public const string EventTTL = "TTL";
		public const string EventUnityStartup = "UnityStartup";
		public const string EventBootstrap = "Bootstrap";
		public const string EventLogInLoad = "LogInLoad";
		public const string EventLogInIdle = "LogInIdle";
		public const string EventAuthProcess = "AuthProcess";
		public const string EventSFXConnect = "SFXConnect";
		public const string EventSFXLogIn = "SFXLogIn";
		public const string EventSFXJoinRoom = "SFXJoinRoom";
		public const string EventLobbyLoad = "LobbyLoad";
		public const string EventAllAssetBundles = "AllAssetBundles";
		public const string EventAssetBundle = "AssetBundle";
		public const string EventAssetManifest = "AssetManifest";
		public const string EventFeatureInit = "FeatureInit";
		public const string EventScreenTransition = "ScreenTransition";
		public const string EventLoadingScreen = "LoadingScreen";

		#endregion // Static public members

		#region Static private members

		/// <summary>
		/// Family values sent in payloads: table or lobby when TTL ends, and cached or manual when
		/// authentication begins.
		/// </summary>
		private const string FamilyTable = "table";
		private const string FamilyLobby = "lobby";
		private const string FamilyCached = "cached";
		private const string FamilyManual = "manual";

		/// <summary>
		/// Genus values chosen from the success flag of End methods; false or a failed load gives
		/// failure.
		/// </summary>
		private const string GenusSuccess = "success";
		private const string GenusFailure = "failure";

		/// <summary>
		/// Economy strings returned by GetUserEconomy; pre_auth is used while there is no user yet.
		/// </summary>
		private const string ZtrackEconomyFacebook = "facebook";
		private const string ZtrackEconomySecureGuest = "secure_guest";
		private const string ZtrackEconomyGuest = "guest";
		private const string ZtrackEconomyPreAuth = "pre_auth";

		#endregion // static private members

		#region Non-static private members

		/// <summary>
		/// Launch time in milliseconds given to Initialize. It is the EngineInit event time and is
		/// set as the TTL event's time offset.
		/// </summary>
		private long baseTimeOffsetInMilliseconds;
		private bool enabled;

		/// <summary>
		/// Ids whose Begin was accepted and whose End has not yet run. Begin and End build separate
		/// EventId instances, so matching depends on how EventId compares for equality.
		/// </summary>
		private HashSet<EventId> inFlightEvents;
		/// <summary>
		/// Game state captured at a bundle's Begin, keyed by bundle name, and removed at its End.
		/// </summary>
		private Dictionary<string, string> assetBundleLoadGameStates;
		private Dictionary<string, string> featureInitGameStates;
		/// <summary>
		/// Only one manifest load is tracked at a time, so its game state is a single field that is
		/// null when no load is open.
		/// </summary>
		private string assetManifestLoadGameState;
		/// <summary>
		/// The source passed to OnTTLBegin, held until OnTTLEnd puts it in the payload.
		/// </summary>
		private string ttlGameState;

		#endregion // Non-static private members

		#region Non-static public members

		public bool initialized { get; private set; }

		/// <summary>
		/// The getter reports only the local flag. The setter also pushes the value to the tracker
		/// and reporter when those singletons are valid. Initialize sets the field directly and
		/// does not push it.
		/// </summary>
		public bool isEnabled
		{
			get
			{
				return enabled;
			}

			set
			{
				if (Singleton<EventPerformanceTracker>.IsInstanceValid())
				{
					Singleton<EventPerformanceTracker>.instance.enabled = value;
				}
				if (Singleton<EventPerformanceZTrackReporter>.IsInstanceValid())
				{
					Singleton<EventPerformanceZTrackReporter>.instance.enabled = value;
				}
				this.enabled = value;
			}
		}

		#endregion // Non-static public members

		#region Constructor/Deconstructor

		/// <summary>
		/// Collections are created here so they are never null during normal use. Nothing is
		/// tracked until Initialize runs.
		/// </summary>
		public GPIManager()
		{
			this.initialized = false;
			this.baseTimeOffsetInMilliseconds = 0;
			this.inFlightEvents = new HashSet<EventId>();
			this.assetBundleLoadGameStates = new Dictionary<string, string>();
			this.featureInitGameStates = new Dictionary<string, string>();
		}

		/// <summary>
		/// From the finalizer only the flags are reset; the collections and singletons are left
		/// alone.
		/// </summary>
		~GPIManager()
		{
			this.Dispose(false);
		}

		#endregion // Constructor/Deconstructor

		#region IDisposable implementation

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both paths clear initialized and enabled, so later On calls are rejected. The full path
		/// removes the reporter from the tracker before disposing and releasing it, then disposes
		/// and releases the tracker. If the tracker is not valid, the reporter is not touched.
		/// </summary>
		virtual protected void Dispose(bool disposing)
		{
			this.initialized = false;
			this.enabled = false;

			if (!disposing)
			{
				// Rest of this clean-up only applies if we're disposing via a Dispose(),
				// not through the garbage collector.
				return;
			}

			this.baseTimeOffsetInMilliseconds = 0;
			this.inFlightEvents.Clear();
			this.assetBundleLoadGameStates.Clear();
			this.featureInitGameStates.Clear();

			if (Singleton<EventPerformanceTracker>.IsInstanceValid())
			{
				if (Singleton<EventPerformanceZTrackReporter>.IsInstanceValid())
				{
					Singleton<EventPerformanceTracker>.instance.RemoveEventPerformanceReporter(Singleton<EventPerformanceZTrackReporter>.instance);
					Singleton<EventPerformanceZTrackReporter>.instance.Dispose();
					Singleton<EventPerformanceZTrackReporter>.Release();
				}

				Singleton<EventPerformanceTracker>.instance.Dispose();
				Singleton<EventPerformanceTracker>.Release();
			}
		}

		#endregion // IDisposable implementation

		#region Public init methods

		/// <summary>
		/// A second call logs an error and keeps the first offset and registration. The reporter is
		/// added to the tracker before any event is sent, so EngineInit already reaches it.
		/// </summary>
		public void Initialize(long timeSinceLaunchInMilliseconds)
		{
			if (this.initialized)
			{
				Singleton<Log>.instance.Error("GPIManager.Initialize: current instance has been initialized already!");
				return;
			}

			this.enabled = true;
			this.baseTimeOffsetInMilliseconds = timeSinceLaunchInMilliseconds;

			Singleton<EventPerformanceTracker>.instance.AddEventPerformanceReporter(Singleton<EventPerformanceZTrackReporter>.instance);
			this.initialized = true;

			Singleton<EventPerformanceTracker>.instance.TrackEventHappened(EventEngineInit, null, this.baseTimeOffsetInMilliseconds);
		}

		#endregion // Public init methods

		#region Public methods

		/// <summary>
		/// TTL is opened once. Repeat calls before OnTTLEnd are ignored and do not replace the
		/// stored source.
		/// </summary>
		public void OnTTLBegin(string source)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventTTL);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			ttlGameState = source;

			// The offset is set before TrackEventBegin so the tracker has it for this id when the
			// event starts.
			Singleton<EventPerformanceTracker>.instance.SetEventTimeOffset(id, this.baseTimeOffsetInMilliseconds);
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		/// <summary>
		/// The family depends on where the user lands, for example isTable false gives lobby. The
		/// source stored at Begin goes into the same payload.
		/// </summary>
		public void OnTTLEnd(bool isTable)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventTTL);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			var family = GPIManager.FamilyLobby;
			if (isTable)
			{
				family = GPIManager.FamilyTable;
			}

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, ttlGameState, null, family);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);

			// The source is cleared so a later TTL cannot reuse it.
			ttlGameState = null;
			inFlightEvents.Remove(id);
		}

		/// <summary>
		/// UnityStartup is recorded on every accepted call, even when Bootstrap is already open,
		/// because it comes before the in-flight check.
		/// </summary>
		public void OnBootstrapInitializeBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			// Track the device startup, using previously calculated start time.
			var unityStartupId = new EventId(EventUnityStartup);
			// This is the time from app start to the current level load, in milliseconds. For
			// example, 4.2 s since startup minus 0.3 s since level load gives 3.9 s, which becomes
			// 3900 ms; the cast drops any fraction.
			long timeInMilliseconds = (long)((Time.realtimeSinceStartup - Time.timeSinceLevelLoad) * 1000);
			Singleton<EventPerformanceTracker>.instance.TrackEventHappened(unityStartupId, timeInMilliseconds);

			// now continue tracking initialization
			var bootstrapId = new EventId(EventBootstrap);
			if (IsEventIdInFlight(bootstrapId))
			{
				return;
			}

			inFlightEvents.Add(bootstrapId);
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(GPIManager.EventBootstrap);
		}

		public void OnBootstrapInitializeEnd()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventBootstrap);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(GPIManager.EventBootstrap);
			inFlightEvents.Remove(id);
		}

		public void OnLoginScreenLoadBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLogInLoad);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			// Game state is attached at Begin, so the payload shows the state the load started
			// from.
			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(GPIManager.EventLogInLoad);
		}

		public void OnLoginScreenLoadEnd()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLogInLoad);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(GPIManager.EventLogInLoad);
			inFlightEvents.Remove(id);
		}

		public void OnLoginIdleBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLogInIdle);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(GPIManager.EventLogInIdle);
		}

		public void OnLoginIdleEnd()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLogInIdle);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(GPIManager.EventLogInIdle);
			inFlightEvents.Remove(id);
		}

		/// <summary>
		/// Authentication is keyed by one id, so only one attempt is tracked at a time.
		/// </summary>
		public void OnAuthProcessBegin(bool isCachedCredentials)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAuthProcess);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			// Cached credentials give family cached; anything else is manual.
			string family = GPIManager.FamilyManual;
			if (isCachedCredentials)
			{
				family = GPIManager.FamilyCached;
			}

			inFlightEvents.Add(id);

			// The full payload is created here. The End method only appends the genus key to it.
			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id,
													Singleton<GameState>.instance.GetCurrentGameStateZtrackString(),
													this.GetUserEconomy(),
													family);
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnAuthProcessEnd(bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAuthProcess);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			// For example, success false leaves genus as failure.
			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			// Note: correct event is created in OnAuthProcessBegin, family doesn't need to be set
			Singleton<EventPerformanceZTrackReporter>.instance.AppendToZTrackPayloadForEvent(id, "genus", result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		/// <summary>
		/// The three Smartfox phases follow the same pattern: state at Begin, genus appended at
		/// End.
		/// </summary>
		public void OnSmartfoxConnectBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventSFXConnect);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnSmartfoxConnectEnd(bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventSFXConnect);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			// Note: correct event is created in OnSmartfoxConnectBegin, family doesn't need to be set
			Singleton<EventPerformanceZTrackReporter>.instance.AppendToZTrackPayloadForEvent(id, "genus", result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnSmartfoxLogInBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventSFXLogIn);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnSmartfoxLogInEnd(bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventSFXLogIn);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			// Note: correct event is created in OnSmartfoxLogInBegin, family doesn't need to be set
			Singleton<EventPerformanceZTrackReporter>.instance.AppendToZTrackPayloadForEvent(id, "genus", result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnSmartfoxJoinRoomBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventSFXJoinRoom);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnSmartfoxJoinRoomEnd(bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventSFXJoinRoom);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			// Note: correct event is created in OnSmartfoxJoinRoomBegin, family doesn't need to be set
			Singleton<EventPerformanceZTrackReporter>.instance.AppendToZTrackPayloadForEvent(id, "genus", result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnLobbyLoadBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLobbyLoad);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(GPIManager.EventLobbyLoad);
		}

		public void OnLobbyLoadEnd()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLobbyLoad);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(GPIManager.EventLobbyLoad);
			inFlightEvents.Remove(id);
		}

		public void OnLoadAllAssetBundlesBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAllAssetBundles);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			inFlightEvents.Add(id);

			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnLoadAllAssetBundlesEnd(bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAllAssetBundles);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			// Only the genus is sent; game state, economy and family are passed as null.
			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, null, null, null, result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnAssetBundleLoadBegin(string bundleName)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			// Keying by bundle name lets different bundles load at the same time, each with its
			// own timing.
			var id = new EventId(EventAssetBundle, bundleName);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			// A leftover state with no open event is replaced, and the replacement is logged.
			if (this.assetBundleLoadGameStates.ContainsKey(bundleName))
			{
				Singleton<Log>.instance.Error("GPIManager.OnAssetBundleLoadBegin: asset bundle load with name={0} already has a game state! Overwriting.", bundleName);
				this.assetBundleLoadGameStates[bundleName] = Singleton<GameState>.instance.GetCurrentGameStateZtrackString();
			}
			else
			{
				this.assetBundleLoadGameStates.Add(bundleName, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			}

			inFlightEvents.Add(id);
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnAssetBundleLoadEnd(string bundleName, bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAssetBundle, bundleName);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			string gameState = null;
			// If no state was stored, the error is logged and the payload still goes out with a
			// null game state.
			if (!this.assetBundleLoadGameStates.ContainsKey(bundleName))
			{
				Singleton<Log>.instance.Error("GPIManager.OnAssetBundleLoadEnd: asset bundle load with name={0} has no game state!", bundleName);
			}
			else
			{
				gameState = this.assetBundleLoadGameStates[bundleName];
				this.assetBundleLoadGameStates.Remove(bundleName);
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, gameState, null, null, result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnAssetManifestLoadBegin()
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAssetManifest);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			// A leftover state from an earlier load is logged and then overwritten.
			if (this.assetManifestLoadGameState != null)
			{
				Singleton<Log>.instance.Error("GPIManager.OnAssetBundleLoadBegin: asset manifest load event already has a game state! Overwriting.");
			}
			this.assetManifestLoadGameState = Singleton<GameState>.instance.GetCurrentGameStateZtrackString();

			inFlightEvents.Add(id);
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
		}

		public void OnAssetManifestLoadEnd(bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventAssetManifest);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			// A missing state is logged, but the event still ends and reports with a null state.
			if (this.assetManifestLoadGameState == null)
			{
				Singleton<Log>.instance.Error("GPIManager.OnAssetManifestLoadEnd: asset manifest load event has no game state!");
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, this.assetManifestLoadGameState, null, null, result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			// Cleared so the next Begin does not see stale state.
			this.assetManifestLoadGameState = null;
			inFlightEvents.Remove(id);
		}

		public void OnFeatureInitBegin(string featureName)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventFeatureInit, featureName);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			// As with bundles, a leftover state for the same feature name is replaced with a
			// logged error.
			if (this.featureInitGameStates.ContainsKey(featureName))
			{
				Singleton<Log>.instance.Error("GPIManager.OnFeatureInitBegin: feature load with name={0} already has a game state! Overwriting.", featureName);
				this.featureInitGameStates[featureName] = Singleton<GameState>.instance.GetCurrentGameStateZtrackString();
			}
			else
			{
				this.featureInitGameStates.Add(featureName, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			}

			// Here the tracker begins before the id is marked in flight, the reverse of most Begin
			// methods. Both happen before the method returns.
			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
			inFlightEvents.Add(id);
		}

		public void OnFeatureInitEnd(string featureName, bool success)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventFeatureInit, featureName);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			string gameState = null;
			if (!this.featureInitGameStates.ContainsKey(featureName))
			{
				Singleton<Log>.instance.Error("GPIManager.OnAssetBundleLoadEnd: feature load with name={0} has no game state!", featureName);
			}
			else
			{
				gameState = this.featureInitGameStates[featureName];
				this.featureInitGameStates.Remove(featureName);
			}

			string result = GPIManager.GenusFailure;
			if (success)
			{
				result = GPIManager.GenusSuccess;
			}

			// Unlike game state, the user economy is read at End, so it reflects the user after
			// the feature has initialized.
			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, gameState, this.GetUserEconomy(), null, result);
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnScreenTransitionBegin(string fromScreenId, string toScreenId)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			// Both screen ids go into one key, and an empty or null side becomes none. For
			// example, from "" to "Lobby" gives "none-Lobby".
			string compositeId = this.FormatFromToScreenIds(fromScreenId, toScreenId);
			var id = new EventId(EventScreenTransition, compositeId);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
			inFlightEvents.Add(id);
		}

		public void OnScreenTransitionEnd(string fromScreenId, string toScreenId)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			// End must be called with the same pair as Begin, or the key will not match and the
			// call is ignored.
			string compositeId = this.FormatFromToScreenIds(fromScreenId, toScreenId);
			var id = new EventId(EventScreenTransition, compositeId);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		public void OnShowLoadingScreenBegin(string loadingScreenName)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLoadingScreen, loadingScreenName);
			if (IsEventIdInFlight(id))
			{
				return;
			}

			Singleton<EventPerformanceTracker>.instance.TrackEventBegin(id);
			inFlightEvents.Add(id);
		}

		public void OnShowLoadingScreenEnd(string loadingScreenName)
		{
			if (!this.IsInstanceReady())
			{
				return;
			}

			var id = new EventId(EventLoadingScreen, loadingScreenName);
			if (!IsEventIdInFlight(id))
			{
				return;
			}

			// For loading screens the game state is read at End, not at Begin.
			Singleton<EventPerformanceZTrackReporter>.instance.AddZTrackPayloadForEvent(id, Singleton<GameState>.instance.GetCurrentGameStateZtrackString());
			Singleton<EventPerformanceTracker>.instance.TrackEventEnd(id);
			inFlightEvents.Remove(id);
		}

		#endregion // Public methods

		#region Non-static private methods

		/// <summary>
		/// Every public On method checks this first. Each rejected call logs its own error.
		/// </summary>
		private bool IsInstanceReady()
		{
			if (!this.initialized)
			{
				Singleton<Log>.instance.Error("GPIManager.IsInstanceReady: current instance has not been initialized yet!");
				return false;
			}

			if (!this.enabled)
			{
				Singleton<Log>.instance.Error("GPIManager.IsInstanceReady: current instance is disabled!");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns an empty string when CasinoApp is not available or the economy value is not
		/// handled, and pre_auth when there is no user.
		/// </summary>
		private string GetUserEconomy()
		{
			if (!CasinoApp.IsInstanceValid())
			{
				Singleton<Log>.instance.Error("GPIManager.UserEconomy: raised before CasinoApp is available!");
				return string.Empty;
			}

			User user = CasinoApp.instance.user;
			if (user == null)
			{
				return GPIManager.ZtrackEconomyPreAuth;
			}

			switch (user.GetUserEconomy())
			{
				case UserEconomy.Facebook:
					return GPIManager.ZtrackEconomyFacebook;

				case UserEconomy.SecureGuest:
					return GPIManager.ZtrackEconomySecureGuest;

				case UserEconomy.Guest:
					return GPIManager.ZtrackEconomyGuest;

				default:
					Singleton<Log>.instance.Error("GPIManager.UserEconomy: unsupported user economy={0}", user.GetUserEconomy());
					break;
			}

			return string.Empty;
		}

		/// <summary>
		/// A null id or a missing set is logged and reported as not in flight.
		/// </summary>
		private bool IsEventIdInFlight(EventId eventId)
		{
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("GPIManager.IsEventIdInFlight: eventId is null!");
				return false;
			}

			if (this.inFlightEvents == null)
			{
				Singleton<Log>.instance.Error("GPIManager.IsEventIdInFlight: GPIManager.inFlightEvents not initialized");
				return false;
			}

			if (this.inFlightEvents.Contains(eventId))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Joins the two screen ids with a hyphen, replacing a null or empty side with none.
		/// </summary>
		private string FormatFromToScreenIds(string fromScreenId, string toScreenId)
		{
			return string.Format("{0}-{1}",
								string.IsNullOrEmpty(fromScreenId) ? "none" : fromScreenId,
								string.IsNullOrEmpty(toScreenId) ? "none" : toScreenId);
		}

		#endregion // Non-static private methods
	}
}
