/*
 * Turns a competition event's server config into a stored, ready-to-show event, and later opens
 * that event's popup from the lobby. SetConfig takes a wrapper dictionary from the caller, or
 * fetches one from the server. ValidateMandatoryConfigData checks it, and HandleSuccess and
 * ReadyToInitializeConfigDataSource then build a config data source, store it in the data model
 * under its event id and run type-specific preparation. The lobby card image is downloaded next,
 * and the main UI feature is requested after that. Each call's outcome reaches its callback
 * through a SetConfigRequest, which is removed from the pending list when it finishes. Static
 * helpers build ZTrack reports tagged with an event's stat identifier.
 */
namespace Wellezo.Poker.Features.CompetitionEvents
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	using Wellezo.Casino;
	using Wellezo.Casino.Network;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.Assets;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;

	using Wellezo.Casino.Platform.SmartFox.Packets.Model;

	using Wellezo.Poker.Auth;
	using Wellezo.Poker.Features.CompetitionEvents.DataSources;
	using Wellezo.Poker.Features.Shootout;
	using Wellezo.Poker.Features.TableList;
	using Wellezo.Poker.Lobby;
	using Wellezo.Poker.UI.Popups;

	using FeatureFramework = Wellezo.Casino.FeatureFramework;

	/// <summary>
	/// Registers the feature under Name. All per-event data lives in dataModel, keyed by the event
	/// id read from the config.
	/// </summary>
	[FeatureFramework.CasinoFeature(Name)]
	public class CompetitionEventsFeature : FeatureFramework.InstantFeature
	{
		// Feature Identifier
		public const string Name = "feature.UnifiedClient.CompetitionEvents";
		public const string FeatureName = Name;

		// Prefab and Feature Name
		public const string CompetitionEventsMainPopupName = "CompetitionEventsMainPopup";

		public const string HoldemTableSelectorPopupName = "HoldemTableSelectorPopup";

		// Error Popup Constants
		public const string ErrorPopupStaticHeaderString = "competition.events.error.header.text";

		public const string ErrorPopupStaticBodyString = "competition.events.error.body.text";

		// Event Types
		public const string CompetitionEventTypeHoldem = "HoldEm";
		/// <summary>
		/// The event type strings are matched exactly, including case, by the switches in
		/// HandleSuccess, ValidateTableConfiguration, ReadyToInitializeConfigDataSource and
		/// CreateDestinationPopup.
		/// </summary>
		public const string CompetitionEventTypeSitNGo = "SitNGo";
		public const string CompetitionEventTypeShootout = "Shootout";

		// Channel
		public const string Channel = "CompetitionEvents";

		// Events	
		public const string DefaultTableType = "normal";

		// Tournament Constants
		public const int DefaultTournamentFee = -1;

		/// <summary>
		/// Used as the fee when checking that a SitNGo stake exists in the table list.
		/// </summary>
		public const int DefaultSnGTournamentFee = 0;

		// Asset Names.
		public const string LobbyCardImageName = "competitionEventsLobbyCard";

		// For Dictionary Lookup
		public const string BadDefaultString = "INVALID DEFAULT VALUE. PLEASE DEBUG THIS.";

		/// <summary>
		/// Sentinel default for missing integer and long fields, so a real value of -1 is treated
		/// as missing. For example, "eid": -1 fails validation.
		/// </summary>
		public const int BadDefaultInt = -1;
		/// <summary>
		/// Passed to callbacks when a request fails before an event id is known.
		/// </summary>
		public const int BadEventId = -1;

		private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsFeature).FullName);

		/// <summary>
		/// Both handles start as EmptyCancelable so Dispose can call Cancel unconditionally. Each
		/// new request overwrites the field, so only the latest request of each kind is cancelled
		/// on dispose.
		/// </summary>
		private ICancelable competitionEventsMainUIFeatureRequest = EmptyCancelable.Instance;
		private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// Holds the config, progress, leaderboard and additional-info data sources per event id.
		/// </summary>
		private CompetitionEventsDataModel dataModel = new CompetitionEventsDataModel();

		/// <summary>
		/// Requests that have started but not finished. FinishConfigRequest removes them.
		/// </summary>
		private List<SetConfigRequest> setConfigRequests = new List<SetConfigRequest>();

		/// <summary>
		/// Filled in when the ShootoutFeature load for a Shootout event completes. Until then it
		/// keeps its default value.
		/// </summary>
		public int shootoutConfigId { get; protected set; }

		public CompetitionEventsFeature() : base()
		{
		}

		/// <summary>
		/// Creates the handle returned to the caller of SetConfig and records it as pending.
		/// </summary>
		private SetConfigRequest StartConfigRequest(Action<bool, int> callback)
		{
			SetConfigRequest setConfigRequest = new SetConfigRequest(callback);
			this.setConfigRequests.Add(setConfigRequest);
			return setConfigRequest;
		}

		/// <summary>
		/// Notifies before removing. A cancelled request is still removed, but its callback is
		/// skipped.
		/// </summary>
		private void FinishConfigRequest(SetConfigRequest request, bool success, int eventId = CompetitionEventsFeature.BadEventId)
		{
			request.NotifyFinished(success, eventId);
			this.setConfigRequests.Remove(request);
		}

		#region Event Methods.
		/// <summary>
		/// Final asset step of the config pipeline. It fails the request if the asset is not a
		/// Texture2D or the config was not stored. Otherwise it attaches the texture to the stored
		/// config and requests the main UI feature. Success is reported only once that feature
		/// loads.
		/// </summary>
		private void OnLobbyCardImageLoaded(SetConfigRequest request, int eventId, string assetName, object asset)
		{
			Texture2D texture = asset as Texture2D;
			if (texture == null)
			{
				CompetitionEventsFeature.classLogger.Warning("OnLobbyCardImageLoaded", "Failed to load asset.", "assetName={0}", new object[] { assetName });
				this.FinishConfigRequest(request, false, eventId);
				return;
			}
			CompetitionEventsConfigDataSource info = GetConfigDataSource(eventId);
			if (info == null)
			{
				CompetitionEventsFeature.classLogger.Warning("OnLobbyCardImageLoaded", "Failed to retrieve valid config data source.", "EventId={0}", new object[] { eventId });
				this.FinishConfigRequest(request, false, eventId);
				return;
			}

			info.lobbyCardTexture = texture;
			// Both handlers capture request and eventId, so the UI feature result is routed back
			// to the right request.
			Action<CompetitionEventsMainUIFeature> loadSuccessHandler = (feature) => this.OnCompetitionEventsMainUIFeatureLoaded(request, eventId);
			Action loadErrorHandler = () => this.OnCompetitionEventsMainUIFeatureFailure(request, eventId);

			this.competitionEventsMainUIFeatureRequest = CasinoApp.instance.features.Request<CompetitionEventsMainUIFeature>(loadSuccessHandler, loadErrorHandler, false);
		}
		#endregion

		#region External Access Methods
		/// <summary>
		/// Callers in this class treat a null result as meaning no config was stored for the event.
		/// </summary>
		public CompetitionEventsConfigDataSource GetConfigDataSource(int eventId)
		{
			return this.dataModel.GetConfigDataSource(eventId);
		}

		public CompetitionEventsProgressDataSource GetProgressDataSource(int eventId)
		{
			return this.dataModel.GetProgressDataSource(eventId);
		}

		public void AddProgressDataSource(int eventId, CompetitionEventsProgressDataSource progressDataSource)
		{
			this.dataModel.AddProgressDataSource(eventId, progressDataSource);
		}

		public void AddLeaderboardDataSource(int eventId, CompetitionEventsLeaderboardDataSource leaderboardDataSource)
		{
			this.dataModel.AddLeaderboardDataSource(eventId, leaderboardDataSource);
		}

		public void AddAdditionalInfoDataSource(int eventId, CompetitionEventsAdditionalDataSource dataSource)
		{
			this.dataModel.AddAdditionalInfoDataSource(eventId, dataSource);
		}

		public CompetitionEventsAdditionalDataSource GetAdditionalInfoDataSource(int eventId)
		{
			return this.dataModel.GetAdditionalInfoDataSource(eventId);
		}

		public CompetitionEventsLeaderboardDataSource GetLeaderboardDataSource(int eventId)
		{
			return this.dataModel.GetLeaderboardDataSource(eventId);
		}

		/// <summary>
		/// Returns false when the event has no stored config or its type is none of SitNGo,
		/// Shootout and HoldEm. In that case no popup is created.
		/// </summary>
		public bool CreateDestinationPopup(int eventId)
		{
			CompetitionEventsConfigDataSource info = GetConfigDataSource(eventId);
			if (info == null)
			{
				CompetitionEventsFeature.classLogger.Warning("CreateDestinationPopup", "Failed to retrieve valid config data source.", "EventId={0}", new object[] { eventId });
				return false;
			}
			bool success = true;
			// Only the SitNGo and Shootout branches use the config's destination as the prefab
			// name. HoldEm always opens a fixed prefab.
			string popupName = info.competitionEventsCardDestination;
			string competitionEventType = info.competitionEventType;

			switch (competitionEventType)
			{
				case CompetitionEventsFeature.CompetitionEventTypeSitNGo:
				case CompetitionEventsFeature.CompetitionEventTypeShootout:
					this.CreateCompetitionEventsMainPopup(popupName, eventId);
					break;
				case CompetitionEventsFeature.CompetitionEventTypeHoldem:
					this.CreateHoldemTableSelectorPopup("HoldemTableSelectorPopupOld", eventId, info);
					break;
				default:
					CompetitionEventsFeature.classLogger.Warning("CreateDestinationPopup", "Attempted to create a destination popup for a nonexistent event type.",
						"popupName={0} EventId={1}", new object[] { popupName, eventId });
					success = false;
					break;
			}
			return success;
		}

		/* Sit N Go Event*/
		private void CreateCompetitionEventsMainPopup(string popupName, int eventId)
		{
			// The setup callback sets eventId only when the popup's Popup component is a
			// CompetitionEventsMainPopup. Otherwise the popup is left without an event id.
			Singleton<PopupFactory>.instance.CreatePopup(popupName,
														delegate(GameObject popup)
														{
															CompetitionEventsMainPopup popupScript = popup.GetComponent<Popup>() as CompetitionEventsMainPopup;
															if (popupScript != null)
															{
																popupScript.eventId = eventId;
															}
														}, false);
		}

		/* Holdem Table Event */
		private void CreateHoldemTableSelectorPopup(string popupName, int eventId, CompetitionEventsConfigDataSource configDataSource)
		{
			Singleton<PopupFactory>.instance.CreatePopup(popupName,
				delegate(GameObject popup)
				{
					HoldemTableSelectorPopup popupScript = popup.GetComponent<Popup>() as HoldemTableSelectorPopup;

					if (popupScript != null)
					{
						popupScript.requester = "competitionEvents";
						popupScript.playerCountOverride = configDataSource.tablePlayerCount;

						TableSelectorConfig.GameSpeed gameSpeed = TableSelectorConfig.GameSpeed.Normal;
						// Compared in lower case, so "Fast" or "FAST" selects Fast. Any other
						// value, such as "turbo", stays Normal.
						if (configDataSource.tableSpeed.ToLower() == "fast")
						{
							gameSpeed = TableSelectorConfig.GameSpeed.Fast;
						}

						popupScript.gameSpeedOverride = gameSpeed;
						popupScript.maxBuyInOverride = configDataSource.tableBuyIn;

						// Tags the table selection with the CompetitionEvents sub-game mode and
						// the event id as a string, for example "42".
						popupScript.subGameModeConfigOverride = new SubGameConfig(SubGameMode.CompetitionEvents, eventId.ToString());
					}
				}, false);
		}

		#endregion

		#region Core Fetching and Setting Methods

		/// <summary>
		/// A non-null dictionary is validated locally. A null dictionary makes the config be
		/// fetched from the server.
		/// </summary>
		public ICancelable SetConfig(CheckableDictionary configDict, Action<bool, int> callback)
		{
			if (configDict != null)
			{
				return SetConfigForDictionary(configDict, callback);
			}
			else
			{
				return SetConfigForDefaultEvent(callback);
			}
		}

		/// <summary>
		/// Invalid input reaches the callback before this method returns the request. Valid input
		/// continues asynchronously through the image download and UI feature load.
		/// </summary>
		public ICancelable SetConfigForDictionary(CheckableDictionary configDict, Action<bool, int> callback)
		{
			SetConfigRequest request = StartConfigRequest(callback);

			bool inputIsValid = this.ValidateMandatoryConfigData(configDict);
			if (inputIsValid)
			{
				HandleSuccess(request, configDict);
			}
			else
			{
				this.FinishConfigRequest(request, false);
			}
			return request;
		}

		/// <summary>
		/// The returned request finishes only after the server response has been handled.
		/// </summary>
		public ICancelable SetConfigForDefaultEvent(Action<bool, int> callback)
		{
			SetConfigRequest request = StartConfigRequest(callback);

			CompetitionEventsConfigDataRequest dataRequest = new CompetitionEventsConfigDataRequest();
			// The first lambda validates the response data, the second continues with it as in
			// SetConfigForDictionary, and the third fails the request without an event id.
			dataRequest.Send(
				(response) => this.ValidateMandatoryConfigData(response.responseData),
				(response) => this.HandleSuccess(request, response.responseData),
				(response) => this.FinishConfigRequest(request, false));

			return request;
		}

		/// <summary>
		/// Runs only after validation, which guarantees that "cd" is a non-empty dictionary with an
		/// "et" entry. The event type is still switched on, and any unknown type fails the request
		/// with BadEventId.
		/// </summary>
		private void HandleSuccess(SetConfigRequest request, CheckableDictionary rawConfigData)
		{
			// Get Config Dictionary from Wrapper Config.
			CheckableDictionary configDataDict = rawConfigData.GetDictionaryCheckable<CheckableDictionary>("cd", null);

			// Initialize Config Data Source.
			// switch based on event type && Read config arguments.
			string eventType = configDataDict.GetString("et", BadDefaultString);
			switch (eventType)
			{
				case CompetitionEventsFeature.CompetitionEventTypeHoldem:
				case CompetitionEventsFeature.CompetitionEventTypeSitNGo:
				case CompetitionEventsFeature.CompetitionEventTypeShootout:
					this.ReadyToInitializeConfigDataSource(request, eventType, configDataDict);
					break;

				default:
					CompetitionEventsFeature.classLogger.Warning("HandleSuccess", "Unknown event type.", "EventType={0}", new object[] { eventType });
					this.FinishConfigRequest(request, false);
					return;
			}
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure logs and returns false. Only a
		/// non-zero error code also sends a ZTrack report. Nested sections are checked last through
		/// the three helper validators.
		/// </summary>
		private bool ValidateMandatoryConfigData(CheckableDictionary wrapperDict)
		{
			// Null and Empty checks.
			if (wrapperDict == null)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Wrapper config is null", string.Empty, new object[] {});
				return false;
			}

			if (wrapperDict.Count == 0)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Wrapper config is empty", string.Empty, new object[] { });
				return false;
			}

			// Read and check error code.
			int errorCode = wrapperDict.GetInt("ec", CompetitionEventsFeature.BadDefaultInt);
			// "ec" must be exactly 0. If the key is missing it reads as -1, which is rejected and
			// reported with value -1.
			if (!errorCode.Equals(0))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Server returned a non-successful error code", "Key={0} errorCode={1}", new object[] { "ec", errorCode });

				// Reports the failing error code in the lobby kingdom under the fail family, on
				// the events counter from GetEventZTrackReport.
				GetEventZTrackReport()
				.ValueStrict(errorCode)
				.KingdomStrict(ZTrackConst.Kingdom.lobby)
				.FamilyStrict(ZTrackConst.Genus.fail)
				.Report();

				return false;
			}

			// Read and check config data.
			CheckableDictionary configDataDict = wrapperDict.GetDictionaryCheckable<CheckableDictionary>("cd", null);
			if (configDataDict == null || configDataDict.Count == 0)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Config Data was empty", "Key={0}", new object[] { "cd" });
				return false;
			}

			// Read and check event type.
			string eventType = configDataDict.GetString("et", BadDefaultString);
			// String fields count as missing when they equal BadDefaultString. Only presence is
			// checked here, not content.
			if (eventType.Equals(BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Failed to retrieve event type", "Key={0}", new object[] { "et" });
				return false;
			}

			// Read EventId.
			int eventId = configDataDict.GetInt("eid", CompetitionEventsFeature.BadDefaultInt);
			if (eventId.Equals(CompetitionEventsFeature.BadDefaultInt))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Failed to retrieve event id.", "Key={0}", new object[] {"eid"});
				return false;
			}

			// Read and check hash verification string.
			string statIdentifier = configDataDict.GetString("si", BadDefaultString);
			if (statIdentifier == BadDefaultString)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Failed to retrieve stat identifier.", "Key={0}", new object[] { "si" });
				return false;
			}

			// Read and check card prefab name.
			string prefabName = configDataDict.GetString("lcp", BadDefaultString);
			if (prefabName.Equals(BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Failed to retrieve prefabName.", "Key={0}", new object[] { "lcp" });
				return false;
			}

			// Read and check card destination.
			string lobbyCardDestination = configDataDict.GetString("lcd", BadDefaultString);
			if (lobbyCardDestination.Equals(BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Failed to retrieve lobbyCardDestination.", "Key={0}", new object[] { "lcd" });
				return false;
			}

			// Read and check image and destination.
			string lobbyCardImageUrl = configDataDict.GetString("wtiu", BadDefaultString);
			if (lobbyCardImageUrl.Equals(BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "Failed to retrieve lobbyCardImageUrl.", "Key={0}", new object[] { "wtiu" });
				return false;
			}

			// Read and check time dictionary.
			CheckableDictionary timeDictionary = configDataDict.GetDictionaryCheckable<CheckableDictionary>("t");
			if (timeDictionary.Count == 0)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "timeDictionary was empty.", "Key={0}", new object[] { "t" });
				return false;
			}

			// Read and check localized string dictionary.
			CheckableDictionary locStringDictionary = configDataDict.GetDictionaryCheckable<CheckableDictionary>("loc");
			if (locStringDictionary.Count == 0)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateMandatoryConfigData", "locStringDictionary was empty.", "Key={0}", new object[] { "loc" });
				return false;
			}

			// Validate Other Event Specific Configuration Data.
			if (!this.ValidateTableConfiguration(configDataDict, eventType) ||
				!this.ValidateTimeConfig(timeDictionary) ||
				!this.ValidateLobbyCardLocStrings(locStringDictionary))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// HoldEm and Shootout need only a buy-in ("b"). SitNGo needs buy-in, player count ("p")
		/// and speed ("s"), plus a matching sit-and-go stake with fee 0 in the table list. Every
		/// other type fails.
		/// </summary>
		private bool ValidateTableConfiguration(CheckableDictionary configData, string eventType)
		{
			// Every event type needs a non-empty "ti" section before its type-specific keys are
			// read.
			CheckableDictionary tableInformationDictionary = configData.GetDictionaryCheckable<CheckableDictionary>("ti");
			if (tableInformationDictionary.Count == 0)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateTableConfiguration", "tableInformationDictionary was empty.", "Key={0}", new object[] { "ti" });
				return false;
			}


			switch (eventType)
			{
				case CompetitionEventsFeature.CompetitionEventTypeHoldem:
				case CompetitionEventsFeature.CompetitionEventTypeShootout:
					// Buy-in is read as a long but compared with the int sentinel, so only -1
					// marks it as missing.
					long tableBuyIn = tableInformationDictionary.GetLong("b", CompetitionEventsFeature.BadDefaultInt);
					if (tableBuyIn == CompetitionEventsFeature.BadDefaultInt)
					{
						CompetitionEventsFeature.classLogger.Warning("ValidateTableConfiguration", "Received invalid table BuyIn.", "Key={0}", new object[] { "b" });
						return false;
					}
					break;
				case CompetitionEventsFeature.CompetitionEventTypeSitNGo:
					long tableBuyInSNG = tableInformationDictionary.GetLong("b", CompetitionEventsFeature.BadDefaultInt);
					int tablePlayerCount = tableInformationDictionary.GetInt("p", CompetitionEventsFeature.BadDefaultInt);
					string tableSpeed = tableInformationDictionary.GetString("s", BadDefaultString);

					// SitNGo validation also depends on the cached TableListFeature. If that
					// feature is not cached, the config is rejected.
					TableListFeature tableListFeature = CasinoApp.instance.features.GetCached<TableListFeature>();
					// Example: b=1000, p=6, s="fast" passes only if the table list has a "sitngo"
					// stake with buy-in 1000, fee 0 and 6 players.
					if (tableBuyInSNG == CompetitionEventsFeature.BadDefaultInt || tablePlayerCount == CompetitionEventsFeature.BadDefaultInt || tableSpeed == BadDefaultString ||
						tableListFeature == null || !tableListFeature.DoesTournamentStakeExist("sitngo", tableBuyInSNG, CompetitionEventsFeature.DefaultSnGTournamentFee, tablePlayerCount))
					{
						CompetitionEventsFeature.classLogger.Warning("ValidateTableConfiguration", "Received invalid table stakes.", "BuyIn={0}, PlayerCount={1}", new object[] { tableBuyInSNG, tablePlayerCount });
						return false;
					}
					break;
				default:
					CompetitionEventsFeature.classLogger.Warning("ValidateTableConfiguration", "Unknown event type.", "EventType={0}", new object[] { eventType });
					return false;
			}

			return true;
		}

		private bool ValidateLobbyCardLocStrings(CheckableDictionary locStringDictionary)
		{
			// Requires "loc" to contain a non-empty "lc" section holding the title, body, buy-in,
			// amount and expired strings. Each must be present, but its value is not inspected.
			CheckableDictionary lobbyCardLocStringsDictionary = locStringDictionary.GetDictionaryCheckable<CheckableDictionary>("lc");
			if (lobbyCardLocStringsDictionary.Count == 0)
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateLobbyCardLocStrings", "lobbyCardLocStringsDictionary was empty.", "Key={0}", new object[] { "lc" });
				return false;
			}
			string titleString = lobbyCardLocStringsDictionary.GetString("lct", CompetitionEventsFeature.BadDefaultString);
			if (titleString.Equals(CompetitionEventsFeature.BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateLobbyCardLocStrings", "Failed to retrieve value for lobbyCardTitle.", "Key={0}", new object[] { "lct" });
				return false;
			}

			string bodyString = lobbyCardLocStringsDictionary.GetString("lcb", CompetitionEventsFeature.BadDefaultString);
			if (bodyString.Equals(CompetitionEventsFeature.BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateLobbyCardLocStrings", "Failed to retrieve value for lobbyCardBody.", "Key={0}", new object[] { "lcb" });
				return false;
			}

			string buyInString = lobbyCardLocStringsDictionary.GetString("lcbt", CompetitionEventsFeature.BadDefaultString);
			if (buyInString.Equals(CompetitionEventsFeature.BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateLobbyCardLocStrings", "Failed to retrieve value for lobbyCardBuyIn.", "Key={0}", new object[] { "lcbt" });
				return false;
			}

			string amountString = lobbyCardLocStringsDictionary.GetString("lca", CompetitionEventsFeature.BadDefaultString);
			if (amountString.Equals(CompetitionEventsFeature.BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateLobbyCardLocStrings", "Failed to retrieve value for lobbyCardAmount.", "Key={0}", new object[] { "lca" });
				return false;
			}

			string expiredString = lobbyCardLocStringsDictionary.GetString("lce", CompetitionEventsFeature.BadDefaultString);
			if (expiredString.Equals(CompetitionEventsFeature.BadDefaultString))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateLobbyCardLocStrings", "Failed to retrieve value for lobbyCardExpiredAmount.", "Key={0}", new object[] { "lce" });
				return false;
			}

			return true;
		}

		private bool ValidateTimeConfig(CheckableDictionary timeConfigDictionary)
		{
			// Start and end times only have to be present. Their order is not compared.
			long startTime = timeConfigDictionary.GetLong("st", CompetitionEventsFeature.BadDefaultInt);
			if (startTime.Equals((long)CompetitionEventsFeature.BadDefaultInt))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateTimeConfig", "Failed to retrieve value for startTime.", "Key={0}", new object[] { "st" });
				return false;
			}

			long endTime = timeConfigDictionary.GetLong("et", CompetitionEventsFeature.BadDefaultInt);
			if (endTime.Equals((long)CompetitionEventsFeature.BadDefaultInt))
			{
				CompetitionEventsFeature.classLogger.Warning("ValidateTimeConfig", "Failed to retrieve value for endTime.", "Key={0}", new object[] { "et" });
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called after HandleSuccess has confirmed a known type. The event id comes from the
		/// parsed data source, not from the raw dictionary.
		/// </summary>
		private void ReadyToInitializeConfigDataSource(SetConfigRequest request, string eventType, CheckableDictionary config)
		{
			// Read eventId.
			// Pass configDict into initialization method.
			CompetitionEventsConfigDataSource configDataSource = new CompetitionEventsConfigDataSource();
			configDataSource.UpdateFromDictionary(config);
			int eventId = configDataSource.eventId;

			// The config is stored before type-specific preparation. If SitNGo preparation then
			// fails, the entry stays in the model even though the request reports failure.
			this.dataModel.AddConfigDataSource(eventId, configDataSource);

			switch (eventType)
			{
				case CompetitionEventsFeature.CompetitionEventTypeSitNGo:
					// Prizes load first, then blinds. The blinds use the buy-in and player count
					// parsed by UpdateFromDictionary. If either step fails, no image download or
					// UI feature request takes place.
					if (!this.InitializePrizesData(eventId, configDataSource))
					{
						// Parsing Unsuccessful, Null or invalid lever encountered.
						CompetitionEventsFeature.classLogger.Warning("ReadyToInitializeConfigDataSource", "Unable to retrieve prize distribution levers from server.", string.Empty, new object[] {});
						this.FinishConfigRequest(request, false, eventId);
						return;
					}

					if (!this.InitializeBlindsData(eventId, configDataSource))
					{
						this.FinishConfigRequest(request, false, eventId);
						return;
					}
					break;
				case CompetitionEventsFeature.CompetitionEventTypeShootout:
					// The Shootout feature request is not awaited. The image download below starts
					// at once, and shootoutConfigId is filled whenever the feature arrives.
					this.shootoutFeatureRequest = CasinoApp.instance.features.Request<ShootoutFeature>((shootoutFeature) => this.OnShootoutFeatureReady(eventId, config, shootoutFeature), () => this.OnShootoutFeatureFailed(eventId));
					break;
				case CompetitionEventsFeature.CompetitionEventTypeHoldem:
					break;
				default:
					break;
			}

			// Download Hook for Lobby Card Image.
			AssetManager.AssetLoadHandler assetHandler = (assetPath, asset) => OnLobbyCardImageLoaded(request, eventId, assetPath, asset);

			// The handler continues the pipeline in OnLobbyCardImageLoaded. Until it runs, the
			// request stays pending.
			BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, configDataSource.lobbyCardImageUrl, assetHandler, ProfilePictureCacheStrategy.Name);
		}

		private bool InitializePrizesData(int eventId, CompetitionEventsConfigDataSource configDataSource)
		{
			// If the SitNGo prize distribution lever is missing, preparation fails. Otherwise the
			// data source decides whether the list parses.
			List<object> prizeDistribution = CasinoApp.instance.levers.Get<List<object>>("feature.UnifiedClient.SitNGoPrizeDistribution", null);
			if (prizeDistribution == null)
			{
				// Lever was null.
				return false;
			}

			return configDataSource.LoadSitNGoPrizeDistribution(prizeDistribution);
		}

		private bool InitializeBlindsData(int eventId, CompetitionEventsConfigDataSource configDataSource)
		{
			TableListFeature tableListFeature = CasinoApp.instance.features.GetCached<TableListFeature>();
			if (tableListFeature == null)
			{
				CompetitionEventsFeature.classLogger.Warning("InitializeBlindsData", "Failed to retrieve feature.", "EventId={0} Feature={1}", new object[] {eventId, "feature.UnifiedClient.TableList"});
				return false;
			}

			long bigBlind;
			long smallBlind;
			// The out parameters are smallBlind then bigBlind, in that order. On success both are
			// copied onto the data source for later display.
			bool success = tableListFeature.GetBlindsForSitNGoFromBuyInAndPlayerCount(configDataSource.tableBuyIn, configDataSource.tablePlayerCount, out smallBlind, out bigBlind);
			if (!success)
			{
				CompetitionEventsFeature.classLogger.Warning("InitializeBlindsData", "Failed to get valid blinds.", "BuyIn={0} PlayerCount={1}", new object[] { configDataSource.tableBuyIn, configDataSource.tablePlayerCount });
				return false;
			}

			configDataSource.bigBlind = bigBlind;
			configDataSource.smallBlind = smallBlind;

			return true;
		}

		/* Shootout / Event Type Holdem Methods. */
		private void OnShootoutFeatureReady(int eventId, CheckableDictionary config, ShootoutFeature shootoutFeature)
		{
			this.shootoutConfigId = shootoutFeature.shootoutConfig.id;
		}

		/// <summary>
		/// A Shootout load failure does not fail the config request and leaves shootoutConfigId
		/// unchanged.
		/// </summary>
		private void OnShootoutFeatureFailed(int eventId)
		{
		}

		#endregion

		#region Internal Events
		/// <summary>
		/// The only place a config request finishes with success=true.
		/// </summary>
		private void OnCompetitionEventsMainUIFeatureLoaded(SetConfigRequest request, int eventId)
		{
			this.FinishConfigRequest(request, true, eventId);
		}

		private void OnCompetitionEventsMainUIFeatureFailure(SetConfigRequest request, int eventId)
		{
			CompetitionEventsFeature.classLogger.Warning("OnCompetitionEventsMainUIFeatureFailure", "Failed to load feature.",
				"EventId={0} FeatureName={1}", new object[] { eventId, "CompetitionEvents_Helpers_ProgressData" });
			this.FinishConfigRequest(request, false, eventId);
		}

		private void OnShootoutFeatureUpdated()
		{
		}

		#endregion

		#region ZTrack
		/// <summary>
		/// The report's family is the event's stat identifier, or an empty string when the feature
		/// is not cached or the event has no stored config.
		/// </summary>
		public static ZTrackReport GetEventZTrackReportForId(int eventId)
		{
			ZTrackReport ztReport = CompetitionEventsFeature.GetEventZTrackReport();
			string eventType = string.Empty;
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature != null)
			{
				CompetitionEventsConfigDataSource configDataSource = feature.GetConfigDataSource(eventId);
				if (configDataSource != null)
				{
					eventType = configDataSource.statIdentifier;
				}
			}
			ztReport.FamilyStrict(eventType);
			return ztReport;
		}

		/// <summary>
		/// Base report on the events counter. Callers add value, kingdom and family before calling
		/// Report.
		/// </summary>
		public static ZTrackReport GetEventZTrackReport()
		{
			return new ZTrackReport().CounterStrict(ZTrackConst.Counter.events);
		}

		/// <summary>
		/// Returns an empty string when no progress data is stored for the event.
		/// </summary>
		public string GetUserProgressRawScoreAsZTrackString(int eventId)
		{
			CompetitionEventsProgressDataSource progressDataSource = this.GetProgressDataSource(eventId);

			return (progressDataSource == null) ? string.Empty : progressDataSource.progressRawScore.ToString();
		}

		/// <summary>
		/// Falls back to "unknown" when the event has no stored config.
		/// </summary>
		public string GetEventTypeAsZtrackString(int eventId)
		{
			CompetitionEventsConfigDataSource configDataSource = GetConfigDataSource(eventId);

			return (configDataSource == null) ? "unknown" : configDataSource.competitionEventType;
		}

		/// <summary>
		/// Returns an empty string when user data is unavailable.
		/// </summary>
		public string GetUserChipsAsZTrackString()
		{
			PokerUserData userData = PokerApp.instance.GetUserData();

			string retVal = string.Empty;
			if (userData != null)
			{
				retVal = userData.totalChips.ToString();
			}

			return retVal;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Cancels the most recent UI and Shootout feature requests before base disposal. Pending
		/// SetConfigRequests in the list are left as they are.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.shootoutFeatureRequest.Cancel();
			this.competitionEventsMainUIFeatureRequest.Cancel();
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Handle returned to SetConfig callers. Cancel only sets a flag that suppresses the
		/// callback; the loading work it started keeps running.
		/// </summary>
		private sealed class SetConfigRequest : ICancelable
		{
			private readonly Action<bool, int> callback;

			private bool isCanceled;

			public SetConfigRequest(Action<bool, int> callback)
			{
				this.callback = callback;
			}

			public void NotifyFinished(bool success, int eventId)
			{
				if (!this.isCanceled)
				{
					this.callback(success, eventId);
				}
			}

			public void Cancel()
			{
				this.isCanceled = true;
			}
		}
	}
}
