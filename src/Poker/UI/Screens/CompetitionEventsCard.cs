/*
 * Drives a smart-lobby card that advertises one competition event and starts it when played. Setup
 * hides the content and registers a router destination. Initialize then runs an asynchronous
 * chain: FTUE feature, table list, competition events feature, then event config. Only when config
 * succeeds does the card fill its labels and become visible. The chosen id is kept in eventId,
 * which later lookups for play, click tracking and lock state all read, and Cleanup cancels any
 * requests still pending.
 */
using UnityEngine;
using System;
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Features.Ftue;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.SmartLobby.UI;

namespace Wellezo.Poker.UI.Screens
{
	public class CompetitionEventsCard : SmartLobbyCard, Wellezo.Casino.Unity.ObjectPool.IPoolable
	{
		/// <summary>
		/// Public route name. Other code can send to it to simulate pressing play on this card,
		/// which ends in PlayPressHelper.
		/// </summary>
		public const string OnSimulatedLobbyCardPlayActionDestination = "OnSimulatedLobbyCardPlayAction";

		private const string LobbyCardName = "CompetitionEventsCard";

		private const string MetaEventIdKey = "eid";

		private const string MetaConfigKey = "cfg";

		private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsCard).FullName);

		//UI Objects
		[RequireField]
		[SerializeField]
		private GameObject displayContent;

		[SerializeField]
		[RequireField]
		private UILabel titleLabel;
		
		[RequireField]
		[SerializeField]
		private UILabel prizeLabel;
		
		[SerializeField]
		[RequireField]
		private UILabel amountLabel;
		
		[SerializeField]
		private UILabel stakesLabel;
		
		[SerializeField]
		[RequireField]
		private UILabel stakesAmountLabel;
		
		[SerializeField]
		private GameObject fastCashField;
		
		[SerializeField]
		private GameObject sngDuelField;
		
		[SerializeField]
		[RequireField]
		private UITexture lobbyCardTexture;

		[SerializeField]
		[RequireField]
		private Casino.UI.ButtonFSMDriver disabledPlayButtonHandler;

		/// <summary>
		/// Each pending request is kept so Cleanup can cancel it. The EmptyCancelable default lets
		/// Cancel be called even when no request was ever made.
		/// </summary>
		private ICancelable ftueFeatureRequest = EmptyCancelable.Instance;
		private ICancelable competitionEventsFeatureRequest = EmptyCancelable.Instance;
		private ICancelable setConfigRequest = EmptyCancelable.Instance;

		/// <summary>
		/// A value of -1 means no event config has been applied yet.
		/// IsCompetitionEventsFeatureValid rejects it, so play and click tracking stop early until
		/// OnConfigSetupFinished stores a real id.
		/// </summary>
		protected int eventId = -1;

		protected override void Setup()
		{
			cardName = LobbyCardName;

			// The card starts hidden with both type-specific fields off. ShowContent later turns
			// the content on along with at most one of those fields.
			displayContent.gameObject.SetActive(false);

			if (sngDuelField != null)
			{
				sngDuelField.SetActive(false);
			}

			if (fastCashField != null)
			{
				fastCashField.SetActive(false);
			}

			isVisible = false;

			AddSimulatedLobbyCardPlayActionDestinations();

			// Presses on the disabled play button still send click analytics through
			// TrackLobbyCardClick.
			disabledPlayButtonHandler.onPreciseUpPressed += OnDisabledButtonUpPrecise;

			base.Setup();
		}

		protected override void Cleanup()
		{
			base.Cleanup();

			// Undoes Setup's subscriptions and any pending tableListLoaded subscription, then
			// cancels outstanding requests so their callbacks are dropped.
			disabledPlayButtonHandler.onPreciseUpPressed -= OnDisabledButtonUpPrecise;

			RemoveListeners();

			RemoveSimulatedLobbyCardPlayActionDestinations();

			competitionEventsFeatureRequest.Cancel();
			setConfigRequest.Cancel();
			ftueFeatureRequest.Cancel();
		}

		protected virtual void AddSimulatedLobbyCardPlayActionDestinations()
		{
			Singleton<PokerRouter>.instance.AddDestination(OnSimulatedLobbyCardPlayActionDestination, OnSimulatedLobbyCardPlayAction);
		}

		protected virtual void RemoveSimulatedLobbyCardPlayActionDestinations()
		{
			Singleton<PokerRouter>.instance.RemoveDestination(OnSimulatedLobbyCardPlayActionDestination);
		}
		private void RemoveListeners()
		{
			TableListFeature.tableListLoaded -= HandleTableListLoaded;
		}

		#region SmartLobby methods
		public override bool Initialize(int protocolVersion, CheckableDictionary metaData,
			string buttonName = "", string headerText = "", string subHeaderText = "")
		{
			// The button and header texts passed in are discarded. The labels are filled from
			// event config in UpdatePrefabFieldsWithConfigData instead.
			base.Initialize(protocolVersion, metaData, String.Empty, string.Empty, String.Empty);

			// Protocol version 1 uses the default event and needs no metadata. Any other version
			// must supply metadata, or the card is disabled.
			if(this.metaData == null && protocolVersion != 1)
			{
				classLogger.Error("Initialize", "Missing required metaData");
				isGameModeEnabled = false;
				return false;
			}
			// If the FTUE feature is already cached, the decision is made now. Otherwise it is
			// requested and the two FTUE callbacks continue the chain. Returning true only means
			// setup goes on; visibility is decided later.
			FtueFeature ftueFeature = CasinoApp.instance.features.GetCached<FtueFeature>();
			if(ftueFeature != null)
			{
				if(!ftueFeature.isHoldemCardFtueDone())
				{
					isGameModeEnabled = false;
					return false;
				}

				RequestEventData();
			}
			else
			{
				ftueFeatureRequest = CasinoApp.instance.features.Request<FtueFeature>(OnFtueFeatureSuccess, OnFtueFeatureFailed);
			}
			return true;
		}

		/// <summary>
		/// Shows the expired text, hides the card and reports it as no longer visible.
		/// ExecutePlayAction calls it when the event's remaining time has run out.
		/// </summary>
		protected override void ExecuteGameModeDisabledAction()
		{
			base.ExecuteGameModeDisabledAction();
			CompetitionEventsFeature competitionEventsFeature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>(CompetitionEventsFeature.FeatureName);
			CompetitionEventsConfigDataSource dataSource = competitionEventsFeature.GetConfigDataSource(eventId);
			if(stakesLabel != null)
			{
				stakesLabel.text = dataSource.competitionEventsExpiredText;
			}
			amountLabel.text = dataSource.competitionEventsExpiredText;
			gameObject.SetActive(false);
			NotifyVisibilityChanged(false);
		}

		protected override void ExecutePlayAction()
		{
			CompetitionEventsFeature competitionEventsFeature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>(CompetitionEventsFeature.FeatureName);
			// No valid feature or no event config yet: report a "failed" click and return. Every
			// exit that does not reach a popup clears the static SmartLobbyCard.isStartingPlay
			// flag.
			if (!IsCompetitionEventsFeatureValid(competitionEventsFeature))
			{
				TrackAction(ZTrackConst.Phylum.failed.ToString(),
				            ZTrackConst.Genus.click, competitionEventsFeature != null ? competitionEventsFeature.GetUserChipsAsZTrackString() : String.Empty);
				classLogger.Warning("ExecutePlayAction", "Failed to load valid competition events feature from cache.", "EventId={0}", eventId);
				SmartLobbyCard.isStartingPlay = false;
				return;
			}

			CompetitionEventsConfigDataSource dataSource = competitionEventsFeature.GetConfigDataSource(eventId);
			string competitionType = dataSource.competitionEventType;
			long remianingTime = dataSource.remainingTime;
			// A remaining time of zero or less means the event is over, so the card switches to
			// its disabled state instead of playing.
			if(remianingTime <= 0)
			{
				ExecuteGameModeDisabledAction();
				isGameModeEnabled = false;
				SmartLobbyCard.isStartingPlay = false;
			}
			else
			{
				// HoldEm events open the destination popup at once. Other types first fetch
				// progress data through the main UI feature, and OnProgressDataSucceeded opens the
				// popup afterwards.
				if(competitionType == "HoldEm")
				{
					if (!competitionEventsFeature.CreateDestinationPopup(eventId))
					{
						SmartLobbyCard.isStartingPlay = false;
					}
				}
				else
				{
					CompetitionEventsMainUIFeature mainUIFeature = CasinoApp.instance.features.GetCached<CompetitionEventsMainUIFeature>();
		            if (mainUIFeature == null)
		            {
		                classLogger.Warning("ExecutePlayAction", "Failed to retrieve the mainUIFeature");
		                SmartLobbyCard.isStartingPlay = false;
		                return;
		            }

					mainUIFeature.SendProgressDataRequest(eventId,  OnProgressDataLoaded);
					// The promo image is loaded alongside the progress request, but only when its
					// URL is configured.
					if (dataSource.IsPromoImageUrlSpecified())
					{
						dataSource.LoadPromoImage();
					}
				}
			}
		}
		protected override void OnSimulatedLobbyCardPlayAction(string destination, object data)
		{
			// Rejects calls routed to any other destination name.
			if(destination != CompetitionEventsCard.OnSimulatedLobbyCardPlayActionDestination)
			{
				classLogger.Warning(CompetitionEventsCard.OnSimulatedLobbyCardPlayActionDestination, "Invalid destination passed to callback.", "destination={0}", destination);
				return;
			}

			PlayPressHelper();
		}
		/// <summary>
		/// Sends two reports. One is the per-event lobby click through TrackAction, with the lock
		/// state as its class. The other is a play_now events table counter, classed by event type
		/// and valued with the table buy-in.
		/// </summary>
		protected override void TrackLobbyCardClick()
		{
			// call common analytics call
			CompetitionEventsFeature feature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>(CompetitionEventsFeature.FeatureName);
			if(!IsCompetitionEventsFeatureValid(feature))
			{
				classLogger.Channel("CompetitionEvents", "TrackLobbyCardClick", "Invalid feature.", "Feature={0}", CompetitionEventsFeature.FeatureName);
				return;
			}

			CompetitionEventsConfigDataSource dataSource = feature.GetConfigDataSource(eventId);
			string phylum = dataSource.competitionEventType;
			long buyIn = dataSource.tableBuyIn;

			TrackAction(phylum,
			            ZTrackConst.Genus.click, feature.GetUserChipsAsZTrackString(), GetShouldLockAsZtrackString());

			var report = new ZTrackReport();
			report.CounterStrict(ZTrackConst.Counter.table).
				KingdomStrict(ZTrackConst.Kingdom.play_now).
				PhylumStrict(ZTrackConst.Phylum.events).
				GenusStrict(ZTrackConst.Genus.click).ClassStrict(phylum).
				MilestoneStrict(feature.GetUserChipsAsZTrackString()).
				Value(buyIn).
				Report();
		}

		private void OnProgressDataLoaded(bool success)
		{
			if (success)
			{
				OnProgressDataSucceeded();
			}
			else
			{
				OnProgressDataFailed();
			}
		}

		private void OnProgressDataSucceeded()
		{
			CompetitionEventsFeature competitionEventsFeature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>();
			// Reached only for non-HoldEm events after progress data loads. If the popup cannot be
			// created, play is released.
			if (!competitionEventsFeature.CreateDestinationPopup(eventId))
			{
				SmartLobbyCard.isStartingPlay = false;
			}
		}

		private void OnProgressDataFailed()
		{
			// Clears the play flag before showing the error, so the card can be pressed again.
			SmartLobbyCard.isStartingPlay = false;
			CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
		}
		private void OnFtueFeatureSuccess(FtueFeature ftueFeature)
		{
			// Mirrors the cached branch of Initialize. Because Initialize has already returned
			// true, the card must hide itself and report the visibility change here.
			if(!ftueFeature.isHoldemCardFtueDone())
			{
				isGameModeEnabled = false;
				gameObject.SetActive(false);
				NotifyVisibilityChanged(false);
			}
			else
			{
				RequestEventData();
			}
		}

		private void OnFtueFeatureFailed()
		{
			// A failed FTUE request does not block the card. Event data is requested as if the
			// FTUE were done.
			Singleton<Log>.instance.Error("{0}Feature={1} is null in competition events card", "FtueError:", Wellezo.Casino.Features.Ftue.FtueFeature.FeatureName);
			RequestEventData();
		}

		private void RequestEventData()
		{
			TableListFeature tableListFeature =
				CasinoApp.instance.features.GetCached<TableListFeature>();
			// Competition events are requested only once the table list feature exists. Otherwise
			// HandleTableListLoaded waits for the static tableListLoaded event. Removing the
			// handler before adding it keeps a single subscription if this runs more than once.
			if(tableListFeature != null)
			{
				competitionEventsFeatureRequest = CasinoApp.instance.features.Request<CompetitionEventsFeature>(OnCompetitionEventsLoaded, OnCompetitionEventsFailed);
			}
			else
			{
				TableListFeature.tableListLoaded -= HandleTableListLoaded;
				TableListFeature.tableListLoaded += HandleTableListLoaded;
			}
		}

		private void OnCompetitionEventsLoaded(CompetitionEventsFeature competitionEventsFeature)
		{
			// Protocol 1 configures the default event, while other versions pick the event from
			// metaData. Both report the chosen id to OnConfigSetupFinished.
			if(protocolVersion == 1)
			{
				setConfigRequest = competitionEventsFeature.SetConfigForDefaultEvent(OnConfigSetupFinished);
			}
			else
			{
				setConfigRequest = competitionEventsFeature.SetConfig(metaData, OnConfigSetupFinished);
			}			
		}

		private void OnConfigSetupFinished(bool success, int eventId)
		{
			if(!success)
			{
				classLogger.Error("OnConfigSetupFinished", "Configuration Setup failed", "EventId={0}", eventId);
				OnCompetitionEventsFailed();
				return;
			}

			// Must be stored before the validity check, because IsCompetitionEventsFeatureValid
			// reads this.eventId.
			this.eventId = eventId;

			CompetitionEventsFeature competitionEventsFeature =
				CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if(!IsCompetitionEventsFeatureValid(competitionEventsFeature))
			{
				classLogger.Error("OnConfigSetupFinished", "CompetitionEventsFeature is not valid", "EventId={0}", eventId);
				OnCompetitionEventsFailed();
				return;
			}

			CompetitionEventsConfigDataSource dataSource = competitionEventsFeature.GetConfigDataSource(this.eventId);

			lobbyCardTexture.mainTexture = dataSource.lobbyCardTexture;
			UpdatePrefabFieldsWithConfigData(dataSource);
			string competitionType = dataSource.competitionEventType;
			ShowContent(competitionType);
		}

		private void OnCompetitionEventsFailed()
		{
			// Only disables game mode. The content has stayed hidden since Setup, so nothing needs
			// to be turned off.
			isGameModeEnabled = false;
		}

		private void HandleTableListLoaded()
		{
			// If another path already loaded the feature, the config step runs directly. Otherwise
			// any earlier request is cancelled before a new one is made, so only one stays
			// pending. The handler then unsubscribes itself, so it runs once per subscription.
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			//defensive check to ensure we don't request it twice.
			if( feature == null)
			{
				competitionEventsFeatureRequest.Cancel();
				competitionEventsFeatureRequest = CasinoApp.instance.features.Request<CompetitionEventsFeature>(OnCompetitionEventsLoaded, OnCompetitionEventsFailed);
			}
			else
			{
				OnCompetitionEventsLoaded(feature);
			}
			TableListFeature.tableListLoaded -= HandleTableListLoaded;
		}
		/// <summary>
		/// HoldEm shows fastCashField. Any other type, including the empty default, shows
		/// sngDuelField. A view report for the event follows.
		/// </summary>
		protected virtual void ShowContent(string competitionEventType = "")
		{
			displayContent.SetActive(true);
			NotifyVisibilityChanged(true);

			if(string.Equals(competitionEventType, "HoldEm"))
			{
				if (fastCashField != null)
				{
					fastCashField.SetActive(true);
				}
			}
			else if (sngDuelField != null)
			{
				sngDuelField.SetActive(true);
			}
			
			// call common analytics call
			CompetitionEventsFeature feature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>(CompetitionEventsFeature.FeatureName);
			TrackAction(feature.GetEventTypeAsZtrackString(eventId),
			            ZTrackConst.Genus.view, feature.GetUserChipsAsZTrackString(), GetShouldLockAsZtrackString());
		}

		/// <summary>
		/// Returns "lock" or "unlocked" from the event config's shouldBeLocked. When the feature or
		/// config is missing it returns an empty string, so the tracking calls that use it still go
		/// out.
		/// </summary>
		private	string GetShouldLockAsZtrackString()
		{
			CompetitionEventsFeature feature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>(CompetitionEventsFeature.FeatureName);
			if(feature == null)
			{
				classLogger.Error("GetShouldLockAsZtrackString", "feature is not initialized","feature={0}", CompetitionEventsFeature.FeatureName);
				return String.Empty;
			}
			
			CompetitionEventsConfigDataSource dataSource = feature.GetConfigDataSource(eventId);
			if(dataSource == null)
			{
				classLogger.Error("GetShouldLockAsZtrackString", "configDataSource is not initialized", "eventId={0}", eventId);
				return String.Empty;
			}
			
			return dataSource.shouldBeLocked ? "lock" :"unlocked";
		}
		/// <summary>
		/// Labels that may be unassigned on the prefab are skipped when null. Title, amount and
		/// prize are written unconditionally.
		/// </summary>
		private void UpdatePrefabFieldsWithConfigData(CompetitionEventsConfigDataSource dataSource)
		{
			if(dataSource == null)
			{
				return;
			}

			if(headerLabel != null)
			{
				headerLabel.text = dataSource.competitionEventsTitleText;
			}

			titleLabel.text = dataSource.CompetitionEventsMainTitle;
			amountLabel.text = dataSource.competitionEventsAmountText;

			if(stakesLabel != null)
			{
				stakesLabel.text = dataSource.competitionEventsStakesText;
			}

			if(stakesAmountLabel != null)
			{
				stakesAmountLabel.text = dataSource.competitionEventsStakesText;
			}

			if(subHeaderLabel != null)
			{
				subHeaderLabel.text = dataSource.competitionEventsBuyInText;
			}

			prizeLabel.text = dataSource.competitionEventsBodyText;
		}

		/// <summary>
		/// Every lobby report starts from the event's own report for eventId. Class is set with the
		/// non-strict setter because callers may pass an empty string, while phylum, genus and
		/// milestone use strict setters.
		/// </summary>
		private void TrackAction(string phylum, ZTrackConst.Genus genus, string milestone, string @class = "")
		{
			CompetitionEventsFeature.GetEventZTrackReportForId(eventId).
				KingdomStrict(ZTrackConst.Kingdom.lobby).
					PhylumStrict(phylum).
				    GenusStrict(genus).
				    Class(@class).
				    MilestoneStrict(milestone).
				    Report();
		}

		/// <summary>
		/// Valid means the feature is present and initialized, eventId has been set (it is not -1),
		/// and a config data source exists for that id.
		/// </summary>
		protected bool IsCompetitionEventsFeatureValid(CompetitionEventsFeature loadedCEFeature)
		{
			if(loadedCEFeature == null || !loadedCEFeature.isInitialized)
			{
				return false;
			}

			if(eventId == -1)
			{
				return false;
			}
			CompetitionEventsConfigDataSource currentEventConfig = loadedCEFeature.GetConfigDataSource(eventId);
			if(currentEventConfig == null)
			{
				return false;
			}

			return true;
		}

		#endregion
		private void OnDisabledButtonUpPrecise()
		{
			TrackLobbyCardClick();
		}

		#region Wellezo.Casino.Unity.ObjectPool.IPoolable implementation

		/// <summary>
		/// Both explicit interface members forward to the inherited pool hooks of the same name.
		/// </summary>
		void Wellezo.Casino.Unity.ObjectPool.IPoolable.OnRetrievedFromPool ()
		{
			OnRetrievedFromPool();
		}

		void Wellezo.Casino.Unity.ObjectPool.IPoolable.OnReturnedToPool (GameObject instance)
		{
			OnReturnedToPool(instance);
		}

		#endregion
	}

	/// <summary>
	/// Holds an event id together with its config dictionary.
	/// </summary>
	public class CompetitionEventsCardEventInfo
	{
		public int id;
		public CheckableDictionary config;
	}
}
