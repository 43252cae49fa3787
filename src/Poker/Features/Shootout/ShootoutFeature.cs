/*
 * Loads the shootout tournament setups with an Ajax request and the player's per-tournament state
 * with SmartFox messages, merging both into one dictionary of ShootoutConfig keyed by tournament
 * id. Initialization completes only once both paths have reported. It then rejoins a shootout the
 * player is still in and registers the router destinations. A join request from the router asks
 * the server for fresh user state, and the reply either joins the shootout room at once or first
 * returns to the lobby and joins on its "joinOK". SmartFox handlers follow the active session
 * across reconnects and are removed on Dispose.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.Feature;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Smartfox.States;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Features.Shootout
{
	/// <summary>
	/// Either path can create an entry in shootoutConfigs first: the Ajax path fills setup data and
	/// the SmartFox path fills user data on the same ShootoutConfig.
	/// </summary>
	[CasinoFeature("Shootout")]
	public class ShootoutFeature : AjaxFeature
	{
		public delegate void UserInformationUpdatedHandler();
		/// <summary>
		/// Raised from UpdateFeatureData after every single or bulk user-state reply, including the
		/// first one during initialization.
		/// </summary>
		public event UserInformationUpdatedHandler ShootoutUpdated;

		public const string DestinationName = "FindShootoutTournament";
		public const string FindTableFailedDestination = "FindShootoutFailed";
		public const string Name = "Shootout";

		/// <summary>
		/// Passed as the default to GetInt, so a config whose id is missing, or is literally -1,
		/// counts as having no id.
		/// </summary>
		public const int InvalidNumericValue = -1;
		private const string DefaultFailureReason = "shootoutFailed";
		/// <summary>
		/// The default config must report exactly this many rounds and exactly this many payout
		/// entries, or the Ajax response is rejected.
		/// </summary>
		private const int NumShootOutRounds = 3;

		// Feature Configuration Keys
		public const string ShootoutConfigDataKey		= "configs";
		public const string ShootoutConfigIdKey			= "id";
		public const string ShootoutRoundsKey			= "rounds";
		public const string ShootoutPlayerCountsKey		= "players";
		public const string ShootoutPayoutsKey			= "payouts";
		
		public const string ShootoutBuyInKey			= "buyin";
		public const string ShootoutWinnerCountsKey		= "winner_count";
		public const string ShootoutSkipCostsKey		= "skip_costs";
		public const string ShootoutSkipCostAmountKey	= "cost";
		public const string ShootoutSkipCostCurrencyKey	= "currency";

		// Ztrack variables for resit
		public bool isTrackingResit = false;
		/// <summary>
		/// These resit fields are filled in FindShootoutTournament when data is "fromBanner" or
		/// "fromFullscreen". They are read and cleared in OnJoinShootoutRoomSendZtrackCall once the
		/// shootout room is joined.
		/// </summary>
		public int placeAtStartOfResit = 0;
		public string roundAtStartOfResit;
		public string ztrackKingdom;

		/// <summary>
		/// Runs its setup only the first time. With no active session it ends initialization
		/// unsuccessfully and returns before base.Init.
		/// </summary>
		protected override void Init()
		{
			if (!isInitialized)
			{
				// Subscribed before the session check, so a session that connects later still gets
				// the response handlers.
				Singleton<SmartfoxConnectionManager>.instance.newActiveSession += NewActiveSmartfoxSession;

				SmartfoxSession curSession = Singleton<SmartfoxConnectionManager>.instance.activeSession;
				if (curSession != null)
				{
					AddHandlersToSmartfoxSession(curSession);

					// make the initial requests
					ajaxRequestFinished = false;
					// Both flags are cleared before the request so DetermineIfDoneInitializing
					// waits for the Ajax reply and the first user-state reply.
					smartfoxRequestFinished = false;
					isJoiningAShootoutTable = false;
					this.SendShootoutUserStatesRequest();
				}
				else
				{
					FinishInitialization(false, false);
					return;
				}
			}

			base.Init();
		}

		// A notification that a new SmartFox session is being connected to, handlers should
		// be registered with the new instance since the old one we were registered with is being discarded.
		private void NewActiveSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			// Handlers stay on the discarded session only until it is replaced. Each new session
			// also triggers a fresh bulk user-state request, even after initialization.
			if (oldSession != null)
			{
				RemoveHandlersFromSmartfoxSession(oldSession);
			}

			if (newSession != null)
			{
				AddHandlersToSmartfoxSession(newSession);
				SendShootoutUserStatesRequest();
			}
		}

		/// <summary>
		/// Called from both HandleSuccess and UpdateFeatureData; whichever finishes second
		/// completes initialization. The early return keeps later user-state replies from adding
		/// the destinations again.
		/// </summary>
		private void DetermineIfDoneInitializing()
		{
			if (isInitialized)
			{
				return;
			}

			if (ajaxRequestFinished && smartfoxRequestFinished)
			{
				PokerSession pokerSession	= Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;

				// Rejoins only when the player is mid-tournament and the session is not already on
				// a Shootout server.
				if (shootoutConfig.userData.isCurrentlyPlaying)
				{
					if (pokerSession == null || pokerSession.currentServer == null || pokerSession.currentServer.serverType != ServerInformation.ServerType.Shootout)
					{
						JoinShootoutRoom();
					}
				}

				AddShootoutDestination();

				FinishInitialization(true, true);
			}
		}

		/// <summary>
		/// Uses latestShootoutConfig, so the most recently requested tournament id wins over the
		/// default when it is known.
		/// </summary>
		private void JoinShootoutRoom()
		{

			PokerSession pokerSession	= Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;

			if (pokerSession == null)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.JoinShootoutRoom encountered invalid poker session, aborting");
				return;
			}

			pokerSession.JoinShootoutTournament(latestShootoutConfig.userData.currentRound, latestShootoutConfig.id);
		}

		#region AjaxFeature Functions (and sub-functions)

		protected override AjaxRequest GetRequest()
		{
			return new ShootoutAllConfigsRequest();
		}

		/// <summary>
		/// Returns null for a null or empty payload. Otherwise it returns only the "configs"
		/// entries that are Dictionary&lt;string, object&gt;; other entries are skipped, so the
		/// list can be empty.
		/// </summary>
		public List<CheckableDictionary> GetDictionaryList(CheckableDictionary payload)
		{
			if (payload == null || payload.Count == 0)
			{
				return null;
			}

			List<CheckableDictionary> dictList = new List<CheckableDictionary>();

			List<object> configDataList = payload.GetArray(ShootoutConfigDataKey);
			if (configDataList != null)
			{
				for (int i = 0; i < configDataList.Count; i++)
				{
					System.Collections.Generic.Dictionary<string, object> configData = configDataList[i] as System.Collections.Generic.Dictionary<string, object>;
					if (configData != null)
					{
						dictList.Add(new CheckableDictionary(configData));
					}
				}
			}

			return dictList;
		}

		/// <summary>
		/// Parses the list into shootoutConfigsData for HandleSuccess. The first entry's id becomes
		/// defaultShootoutId. For example, ids 7 and 9 give a default of 7, but one entry without
		/// an id rejects the whole response.
		/// </summary>
		protected override bool ValidateResponse(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}

			// add all available configs to dictionary
			shootoutConfigsData = GetDictionaryList(response.responseData);
			if (shootoutConfigsData == null || shootoutConfigsData.Count == 0)
			{
				return false;
			}
			// A null entry or any missing id fails validation, even if earlier entries were fine.
			for (int i = 0; i < shootoutConfigsData.Count; i++)
			{
				if (shootoutConfigsData[i] == null)
				{
					return false;
				}
				int id = shootoutConfigsData[i].GetInt(ShootoutConfigIdKey, InvalidNumericValue);
				if (id == InvalidNumericValue)
				{
					return false;
				}

				if (i == 0)
				{
					defaultShootoutId = id;
				}
			}
			
			// quick sanity check to make sure we got a default feature data
			if (defaultShootoutId == 0)
			{
				// Zero is the "unset" id throughout this class, so a first entry with id 0 is
				// rejected here.
				return false;
			}

			// Only the default config is checked for round and payout counts; the other configs
			// are not.
			CheckableDictionary defaultConfigData = shootoutConfigsData[0];

			// validate total number of rounds
			int numRounds = defaultConfigData.GetInt(ShootoutRoundsKey, 0);
			if (numRounds != NumShootOutRounds)
			{
				return false;
			}
			
			// quick sanity check to make sure we got the payout array
			List<object> payoutsArray = defaultConfigData.GetArray(ShootoutPayoutsKey);
			if (payoutsArray == null || payoutsArray.Count != NumShootOutRounds)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// ajaxRequestFinished stays false on this path, so DetermineIfDoneInitializing can never
		/// complete initialization afterwards.
		/// </summary>
		protected override void HandleFailure(AjaxResponse response)
		{
			FinishInitialization(false);
		}

		/// <summary>
		/// Merges each validated setup into shootoutConfigs. An entry already created by a SmartFox
		/// reply only gets its setup data updated.
		/// </summary>
		protected override void HandleSuccess(AjaxResponse response)
		{
			foreach(CheckableDictionary configData in shootoutConfigsData)
			{
				int id = configData.GetInt(ShootoutConfigIdKey, InvalidNumericValue);
				if (id == InvalidNumericValue)
				{
					continue;
				}
		
				AddConfig(id, configData);
			}

			ajaxRequestFinished = true;
			DetermineIfDoneInitializing();
		}

		#endregion

		/// <summary>
		/// Unsubscribes from session changes and removes handlers and router destinations before
		/// the base class disposes.
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= NewActiveSmartfoxSession;
			if (Singleton<SmartfoxConnectionManager>.instance.activeSession != null)
			{
				RemoveHandlersFromSmartfoxSession(Singleton<SmartfoxConnectionManager>.instance.activeSession);
			}

			RemoveShootoutDestination();

			base.Dispose(isDisposing);
		}

		#region Class Members

		/// <summary>
		/// Returns the default tournament's config, or logs an error and returns null when no
		/// configs are loaded or the default id is absent.
		/// </summary>
		public ShootoutConfig shootoutConfig
		{
			get
			{
				if (shootoutConfigs == null || shootoutConfigs.Count <= 0 || defaultShootoutId == 0 || !shootoutConfigs.ContainsKey(defaultShootoutId))
				{
					Singleton<Log>.instance.Error("ShootoutFeature.get_ShootoutConfig encountered invalid shootoutConfig dictionary");
					return null;
				}

				return shootoutConfigs[defaultShootoutId];
			}
		}

		/// <summary>
		/// Falls back to the default config when no valid tournament was requested through
		/// FindShootoutTournament.
		/// </summary>
		public ShootoutConfig latestShootoutConfig
		{
			get
			{
				// this is intended to handle the scenario where a user jumps into a table from a custom placed "play now" call
				if (!IsValidConfig(mostRecentlyJoinedShootoutId))
				{
					return shootoutConfig;
				}

				return GetShootoutConfig(mostRecentlyJoinedShootoutId);
			}
		}

		public ShootoutConfig GetShootoutConfig(int configId)
		{
			if (IsValidConfig(configId))
			{
				return shootoutConfigs[configId];
			}

			return shootoutConfig;
		}

		/// <summary>
		/// Any nonzero id present in shootoutConfigs is valid; 0 never is.
		/// </summary>
		public bool IsValidConfig(int configId)
		{
			if (configId == 0)
			{
				return false;
			}

			return shootoutConfigs.ContainsKey(configId);
		}

		/// <summary>
		/// Does nothing before initialization. A configId of 0 means the default tournament's id.
		/// </summary>
		public void RequestUserInformation(int configId = 0)
		{
			if (isInitialized)
			{
				SendShootoutUserStateRequest(configId != 0 ? configId : shootoutConfig.id);
			}
		}

		public void RequestUserInformationAllConfigs()
		{
			if (isInitialized)
			{
				SendShootoutUserStatesRequest();
			}
		}

		#endregion

		#region Shootout Smartfox Handlers

		/// <summary>
		/// With configId 0 the shootout_id field is left unset on the request.
		/// </summary>
		private void SendShootoutUserStateRequest(int configId = 0)
		{
			GetShootoutUserState request = new GetShootoutUserState();

			if (configId != 0)
			{
				request.shootout_id = configId;
			}

			Singleton<SmartfoxConnectionManager>.instance.SendMessage(request);
		}

		private void SendShootoutUserStatesRequest()
		{
			GetShootoutUserStates request = new GetShootoutUserStates();

			Singleton<SmartfoxConnectionManager>.instance.SendMessage(request);
		}

		/// <summary>
		/// The same method references are used in RemoveHandlersFromSmartfoxSession, so removal
		/// matches these registrations.
		/// </summary>
		private void AddHandlersToSmartfoxSession(SmartfoxSession session)
		{
			session.AddResponseHandler("userShootoutState", OnShootoutUserState);
			session.AddResponseHandler("userShootoutStates", OnShootoutUserStates);
		}

		private void RemoveHandlersFromSmartfoxSession(SmartfoxSession session)
		{
			session.RemoveResponseHandler("userShootoutState", OnShootoutUserState);
			session.RemoveResponseHandler("userShootoutStates", OnShootoutUserStates);
		}
		
		private void OnShootoutUserState(string commandName, ISmartFoxPacket packet)
		{
			ShootoutUserState userState = packet as ShootoutUserState;
			if (userState == null)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.OnShootoutUserState encountered invalid shootout user state instance, aborting");
				return;
			}

			// The merged state is stored before UpdateFeatureData notifies listeners and may start
			// a join.
			AddConfig(userState);

			UpdateFeatureData();
		}

		private void OnShootoutUserStates(string commandName, ISmartFoxPacket packet)
		{
			ShootoutUserStates userStates = packet as ShootoutUserStates;
			if (userStates == null || userStates.userStates == null)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.OnShootoutUserStates encountered invalid shootout user states instance, aborting");
				return;
			}

			foreach (KeyValuePair<int, ShootoutUserState> userStateData in userStates.userStates)
			{
				AddConfig(userStateData.Value);
			}

			UpdateFeatureData();
		}

		/// <summary>
		/// Updates the setup data of an existing config or creates a new one from the setup alone.
		/// </summary>
		private void AddConfig(int id, CheckableDictionary configData)
		{
			if (shootoutConfigs.ContainsKey(id))
			{
				shootoutConfigs[id].SetShootoutSetupData(configData);
			}
			else
			{
				shootoutConfigs[id] = new ShootoutConfig(id, configData);
			}
		}

		private void AddConfig(ShootoutUserState userState)
		{

			// Id 0 is the unset value, so such a state is logged and dropped.
			if (userState.shootoutId == 0)
			{
				Singleton<Log>.instance.Error("Invalid shootoutId detected in ShootoutUserState response packet");
				return;
			}

			if (shootoutConfigs.ContainsKey(userState.shootoutId))
			{
				shootoutConfigs[userState.shootoutId].SetShootoutUserData(userState);
			}
			else
			{
				shootoutConfigs[userState.shootoutId] = new ShootoutConfig(userState);
			}
		}

		/// <summary>
		/// Runs after every user-state reply. The first reply during initialization marks the
		/// SmartFox side finished. A pending join then continues, because the reply carries the
		/// up-to-date round used by JoinShootoutRoom.
		/// </summary>
		private void UpdateFeatureData()
		{
			if (ShootoutUpdated != null)
			{
				ShootoutUpdated();
			}

			if (!isInitialized)
			{
				smartfoxRequestFinished = true;
				DetermineIfDoneInitializing();
			}

			if (isJoiningAShootoutTable)
			{
				PokerSession pokerSession	= Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;

				if (pokerSession == null)
				{
					Singleton<Log>.instance.Error("ShootoutFeature.OnShootoutUserState encountered invalid poker session, aborting");
					return;
				}
				
				// A player still seated at a table is sent back to the lobby first. The shootout
				// join waits for that lobby's "joinOK".
				if (pokerSession.stateMachine != null && pokerSession.stateMachine.currentState is AtTableState)
				{
					// Registered before JoinLobby so the lobby's "joinOK" reply cannot arrive
					// unhandled.
					pokerSession.AddResponseHandler("joinOK", OnJoinLobbySendShootoutRequest);

					pokerSession.JoinLobby();
				}
				else
				{
					JoinShootoutRoom();
					// Clearing the flag lets FindShootoutTournament accept the next join request.
					isJoiningAShootoutTable = false;
				}

			}
		}

		/// <summary>
		/// Continues a join that was deferred until the lobby is reached.
		/// </summary>
		private void OnJoinLobbySendShootoutRequest(string commandName, ISmartFoxPacket packet)
		{
			if (commandName != "joinOK")
			{
				Singleton<Log>.instance.Error("ShootoutFeature.OnJoinLobbySendShootoutRequest encountered invalid command name={0}, expected={1}, aborting", commandName, "joinOK");
				return;
			}

			SmartfoxSession session	= Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if (session == null)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.OnJoinLobbySendShootoutRequest encountered invalid smartfox session, aborting");
				return;
			}

			// Removed before JoinShootoutRoom, so the shootout room's own "joinOK" does not run
			// this handler again.
			session.RemoveResponseHandler("joinOK", OnJoinLobbySendShootoutRequest);

			if (isTrackingResit)
			{
				// Registered before the join so that the shootout room's "joinOK" reaches the
				// resit tracking handler.
				session.AddResponseHandler("joinOK", OnJoinShootoutRoomSendZtrackCall);
			}

			JoinShootoutRoom();
			isJoiningAShootoutTable = false;
		}

		/// <summary>
		/// Runs once per resit. It records success only if the joined server is a Shootout server,
		/// then clears tracking and unregisters itself either way.
		/// </summary>
		private void OnJoinShootoutRoomSendZtrackCall(string commandName, ISmartFoxPacket packet)
		{
			if (commandName != "joinOK")
			{
				Singleton<Log>.instance.Error("ShootoutFeature.OnJoinShootoutRoomSendZtrackCall encountered invalid command={0}, expected={1}, aborting", commandName, "joinOK");
				return;
			}

			PokerSession pokerSession	= Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;

			if (pokerSession == null)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.OnJoinLobbySendShootoutRequest encountered invalid poker session, aborting");
				return;
			}

			if (pokerSession.currentServer.serverType == ServerInformation.ServerType.Shootout)
			{
				Singleton<ShootoutStatTracking>.instance.TrackResitSuccess(ztrackKingdom, roundAtStartOfResit, placeAtStartOfResit);
			}
			
			// stop tracking resit
			isTrackingResit = false;

			// remove this ztrack handler
			pokerSession.RemoveResponseHandler("joinOK", OnJoinShootoutRoomSendZtrackCall);
		}

		/// <summary>
		/// Router callback for joining a tournament. A CheckableDictionary in data selects the
		/// tournament id, with the default used when the dictionary has no id. Other data keeps the
		/// previously chosen id.
		/// </summary>
		public void FindShootoutTournament(string destination, object data)
		{
			if (destination != DestinationName)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.FindShootoutTournament called with invalid destination name={0}, expected={1}, aborting", destination, DestinationName);
				return;
			}

			if (defaultShootoutId == 0)
			{
				Singleton<Log>.instance.Error("ShootoutFeature.FindShootoutTournament called prior to setting a valid defaultShootoutId");
				return;
			}

			CheckableDictionary configData = data as CheckableDictionary;
			if (configData != null)
			{
				// Set before the guard below, so the chosen id is remembered even when this
				// request is ignored.
				mostRecentlyJoinedShootoutId = configData.GetInt(ShootoutConfigIdKey, defaultShootoutId);
			}

			PokerSession pokerSession	= Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			// Ignored while a join is already pending or the session is finding a table. The join
			// itself starts from the user-state reply in UpdateFeatureData.
			if (!isJoiningAShootoutTable && pokerSession != null && pokerSession.stateMachine != null && !(pokerSession.stateMachine.currentState is FindingTableState))
			{
				// do the check here to ensure we only have one resit call at a time
				
				this.isJoiningAShootoutTable = true;

				PokerTableFeature _pokerTableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>() as PokerTableFeature;

				if (data != null)
				{
					// check for special string parameters - these are associated with resit tracking
					if (data.ToString() == "fromBanner" || data.ToString() == "fromFullscreen")
					{
						if (_pokerTableFeature != null)
						{
							if (_pokerTableFeature.table != null)
							{
								this.isTrackingResit = true;
								this.roundAtStartOfResit = this.shootoutConfig.userData.ztrackCurrentRound;
								this.placeAtStartOfResit = _pokerTableFeature.table.placeInTournament;

								if (data.ToString() == "fromBanner")
								{
									this.ztrackKingdom = "knocked_out_message";
									Singleton<ShootoutStatTracking>.instance.TrackKnockedOutBannerPlayNow ();
								}
								else
								{
									this.ztrackKingdom = "tournament_end_message";
									Singleton<ShootoutStatTracking>.instance.TrackTournamentOverPopupPlayNow ();
								}
							}
						}
					}
				}

				// When mostRecentlyJoinedShootoutId is still 0, the request goes out without an
				// id.
				SendShootoutUserStateRequest(mostRecentlyJoinedShootoutId);
			}
		}

		/// <summary>
		/// Uses data's text as the failure reason, or "shootoutFailed" when data is null.
		/// </summary>
		private void FindTableFailed(string destination, object data)
		{
			string failureReason = DefaultFailureReason;
			if (data != null)
			{
				failureReason = data.ToString();
			}

			Singleton<PokerRouter>.instance.ShowFindTableFailurePopup(failureReason);
		}

		/// <summary>
		/// Called only once initialization completes, so the router cannot reach
		/// FindShootoutTournament before configs exist.
		/// </summary>
		private void AddShootoutDestination()
		{
			Singleton<PokerRouter>.instance.AddDestination(DestinationName, FindShootoutTournament);
			Singleton<PokerRouter>.instance.AddDestination(FindTableFailedDestination, FindTableFailed);
		}

		private void RemoveShootoutDestination()
		{
			Singleton<PokerRouter>.instance.RemoveDestination(DestinationName);
			Singleton<PokerRouter>.instance.RemoveDestination(FindTableFailedDestination);
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Shared by the Ajax and SmartFox paths, keyed by tournament id.
		/// </summary>
		private Dictionary<int, ShootoutConfig> shootoutConfigs = new Dictionary<int, ShootoutConfig>();
		/// <summary>
		/// Holds the parsed Ajax configs from ValidateResponse until HandleSuccess reads them.
		/// </summary>
		private List<CheckableDictionary> shootoutConfigsData = null;

		private bool ajaxRequestFinished = false;
		private bool smartfoxRequestFinished = false;
		/// <summary>
		/// Set by FindShootoutTournament and cleared when JoinShootoutRoom is finally called for
		/// that request.
		/// </summary>
		private bool isJoiningAShootoutTable = false;

		// There may be cases where we want to join a different Shootout Tournament than the
		// lobby automatically does, this variables tracks the most recent request so that
		// lobby won't reload a different tournament than the user intended.
		private int mostRecentlyJoinedShootoutId = 0;
		/// <summary>
		/// Stays 0 until a valid Ajax response is received, and FindShootoutTournament refuses to
		/// run while it is 0.
		/// </summary>
		private int defaultShootoutId = 0;

		#endregion
	}
}
