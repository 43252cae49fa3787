/*
 * Shows one competition event, chosen by eventId, with its config, the user's progress and top
 * leaders, a table of play cells and a rules-and-prizes view. Start checks the cached
 * CompetitionEventsFeature data sources and gives up with an error popup if any are missing. Table
 * cells arrive asynchronously from the prefab pool and are bound in the order they load. Button
 * handlers fetch leaderboard or rules data through ajax handlers, show a spinner meanwhile and
 * cache the results in the feature. DoCleanup releases requests, subscriptions, pool requests and
 * delayed invocations, and runs on dismissal, on destruction and before play.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.Table.State;
using Wellezo.Poker.UI.Payments;

namespace Wellezo.Poker.UI.Popups
{
	public class CompetitionEventsMainPopup : Popup
	{
		/// <summary>
		/// Identifiers a table cell reports through ButtonPressed; OnTableCellButtonPressed matches
		/// them to pick the action and ignores any other identifier.
		/// </summary>
		public const string PlayButtonName = "PlayButton";
		public const string BuyChipsGoldButtonName = "BuyChipsGold";
		public const string SkipRoundButtonName = "SkipRound";

		private const string TableCellPrefabName = "CompetitionEventsMainTableCell";
		private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsMainPopup).FullName);

		/// <summary>
		/// Every feature lookup, request, stat report and table cell uses this id, so it must be
		/// set before Start runs.
		/// </summary>
		public int eventId
		{
			get;
			set;
		}

		[RequireField]
		[SerializeField]
		private GameObject eventContent = null;

		[RequireField]
		[SerializeField]
		private GameObject eventRulesContent = null;

		[SerializeField]
		private DynamicTableCell[] topLeadersDataBinders = null;

		[RequireField]
		[SerializeField]
		private DynamicTableCell mainConfigDataBinder = null;

		[SerializeField]
		private DynamicTableCell progressDataBinder = null;

		[RequireField]
		[SerializeField]
		private DynamicTableCell additionalInfoDataBinder = null;

		[SerializeField]
		[RequireField]
		private UIGrid tableGrid = null;

		[SerializeField]
		[RequireField]
		private UIWidget leaderboardButton = null;

		[RequireField]
		[SerializeField]
		private UILabel rulesAndPrizesInfoText = null;

		[RequireField]
		[SerializeField]
		private UIWidget rulesAndPrizesButton = null;

		[RequireField]
		[SerializeField]
		private GameObject closeButtonGameObject = null;

		[SerializeField]
		private UILabel userName = null;

		[SerializeField]
		[RequireField]
		private UISlider progressBar = null;

		[SerializeField]
		[RequireField]
		private GameObject trophyEarnedEffect = null;

		[SerializeField]
		private GameObject promoImageContainer = null;

		/// <summary>
		/// Set only on the cancel path; OnDismissed reports it as 1 in the dismissed args,
		/// otherwise 0.
		/// </summary>
		private bool cancelled = false;
		private PokerUserData pokerUserData = null;
		private bool BuyPageRequestInFlight = false;
		/// <summary>
		/// Spinner most recently started by StartSpinner; StopSpinner stops, disposes and clears
		/// it, and does nothing when it is null.
		/// </summary>
		private LoadingSpinner loadingSpinner;
		/// <summary>
		/// Outstanding requests; DoCleanup cancels and clears each one, and a non-null
		/// additionalInfoRequester blocks a second rules request.
		/// </summary>
		private CompetitionEventsLeaderboardAjaxHandler leaderboardDataRequester;
		private CompetitionEventsAdditionalInfoAjaxHandler additionalInfoRequester;
		/// <summary>
		/// Pooled cells handed to this popup, in load order; a cell's position here picks its table
		/// config and name prefix, and OnDismissed recycles them all.
		/// </summary>
		private List<GameObject> tableDataCells = new List<GameObject>();
		/// <summary>
		/// Key for the delayed Dismiss scheduled in PrepareToPlay, so DoCleanup can cancel exactly
		/// that invocation through CancelInvokeByRequester.
		/// </summary>
		private object delayedInvocationObject = new object();

		#region implemented abstract members of Popup

		/// <summary>
		/// Validates before building anything: the config source, its rawData, the progress source
		/// and the main UI feature are all required. Table cells are requested only after the pool
		/// has primed the cell prefab, through InitializeTableData, while the static views are
		/// bound right away.
		/// </summary>
		public override void Start()
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			CompetitionEventsMainUIFeature mainUIFeature = CasinoApp.instance.features.GetCached<CompetitionEventsMainUIFeature>();

			CompetitionEventsConfigDataSource configDataSource = feature == null ? null : feature.GetConfigDataSource(eventId);
			CompetitionEventsProgressDataSource progressDataSource = feature == null ? null : feature.GetProgressDataSource(eventId);
			if (configDataSource == null || configDataSource.rawData == null || progressDataSource == null || mainUIFeature == null)
			{
				classLogger.Error("Start",	"Could not load required features or data sources", "EventId={0}", eventId);
				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				// Dismissal is deferred to the next frame through InvokeOnNextFrame instead of
				// being called inside Start.
				CasinoUtility.InvokeOnNextFrame(this, Dismiss);
				return;
			}

			BehaviorSingleton<PrefabPoolManager>.instance.PrimePool(CompetitionEventsMainPopup.TableCellPrefabName, InitializeTableData);
			InitializePromoImage(configDataSource);

			base.Start();

			// The popup opens on the event view; ToggleContent switches between the two views
			// later.
			if (eventRulesContent != null)
			{
				eventRulesContent.SetActive(false);
			}

			InititializeNonDynamicDataView();
			InitializeMainData(configDataSource);
			InitializeProgressData(progressDataSource);
			// The trophy shows now only if the user's level is above zero.
			SetTrophyEffectVisibility(true);
			leaderboardButton.enabled = true;
		}

		/// <summary>
		/// Clears SmartLobbyCard.isStartingPlay and runs cleanup again; DoCleanup tolerates a
		/// second run because requesters are nulled and removing an absent event handler does
		/// nothing.
		/// </summary>
		public override void OnDestroy()
		{
			SmartLobbyCard.isStartingPlay = false;
			DoCleanup();
			
			base.OnDestroy();
		}

		/// <summary>
		/// Shows the user's first name. If the user data is not PokerUserData or the label is
		/// unassigned, only a warning is logged and the label is left untouched.
		/// </summary>
		private void InititializeNonDynamicDataView()
		{
			pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
			if (pokerUserData == null || userName == null)
			{
				classLogger.Warning("InititializeNonDynamicDataView", "Could not set user name from PokerUserData.", "EventId={0}", eventId);
				return;
			}

			userName.text = pokerUserData.firstName;
		}

		private void InitializeMainData(CompetitionEventsConfigDataSource configDataSource)
		{
			if (mainConfigDataBinder == null)
			{
				classLogger.Warning("InitializeMainData", "No main configuration data binder referenced on popup.", string.Empty);
				return;
			}

			mainConfigDataBinder.InitWithDictionary(configDataSource.rawData);
		}

		/// <summary>
		/// Binds the raw progress data, fills the bar and the leader slots, then reports the
		/// event-screen view stat.
		/// </summary>
		private void InitializeProgressData(CompetitionEventsProgressDataSource progressDataSource)
		{
			progressDataBinder.InitWithDictionary(progressDataSource.rawData);

			UpdateUserProgressBar(progressDataSource.currentUsersProgress, progressDataSource.currentUsersMaxProgress);
			InitializeTopLeadersData(progressDataSource.topUserProgress);

			SendViewStat(ZTrackConst.Kingdom.event_screen, ZTrackConst.Genus.view);
		}

		/// <summary>
		/// Binder i gets the i-th leader, or null when there are fewer leaders: with three binders
		/// and two leaders, the third binder is initialized with null. Unassigned binder slots are
		/// skipped.
		/// </summary>
		private void InitializeTopLeadersData(List<CheckableDictionary> progressData)
		{
			for (int i = 0, count = topLeadersDataBinders.Length; i < count; ++i)
			{
				if (topLeadersDataBinders[i] != null)
				{
					topLeadersDataBinders[i].InitWithDictionary(progressData != null && i < progressData.Count ? progressData[i] : null);
				}
			}
		}

		/// <summary>
		/// Callback from PrimePool. The event type decides how many cells are requested: one for
		/// SitNGo, numTournamentRounds for Shootout (3 rounds give 3 requests), and none for any
		/// other type. Each request ends in OnTableCellLoaded.
		/// </summary>
		private void InitializeTableData(GameObject prefab)
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			CompetitionEventsConfigDataSource configDataSource = feature == null ? null : feature.GetConfigDataSource(eventId);
			if (configDataSource == null)
			{
				classLogger.Warning("InitializeTableData", "Failed to retrieve config data source from feature",
					"EventId={0} Feature={1}", eventId, "feature.UnifiedClient.CompetitionEvents");
				return;
			}

			switch (configDataSource.competitionEventType)
			{
				case "SitNGo":
					{
						BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, CompetitionEventsMainPopup.TableCellPrefabName, tableGrid.transform, OnTableCellLoaded);
					}
					break;
				case "Shootout":
					{
						for (int i = 0, count = configDataSource.numTournamentRounds; i < count; i++)
						{
							BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, CompetitionEventsMainPopup.TableCellPrefabName, tableGrid.transform, OnTableCellLoaded);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Uses the texture at once if it has already loaded, otherwise waits for PromoImageLoaded,
		/// which DoCleanup unsubscribes. Without a container nothing is done.
		/// </summary>
		private void InitializePromoImage(CompetitionEventsConfigDataSource configDataSource)
		{
			if (promoImageContainer == null)
			{
				return;
			}

			if (configDataSource.promoImageTexture != null)
			{
				OnPromoImageLoaded(configDataSource.promoImageTexture);
			}
			else
			{
				configDataSource.PromoImageLoaded += OnPromoImageLoaded;
			}
		}

		/// <summary>
		/// The container is activated only when both a texture and a UITexture child exist, so a
		/// failed load leaves it as it was.
		/// </summary>
		private void OnPromoImageLoaded(Texture2D promoImageTexture)
		{
			if (promoImageTexture == null)
			{
				classLogger.Warning("OnPromoImageLoaded", "Promo Texture2D was null.", "EventId={0}", eventId);
				return;
			}

			UITexture imageHolder = promoImageContainer.GetComponentInChildren<UITexture>();
			if (imageHolder == null)
			{
				classLogger.Warning("OnPromoImageLoaded", "Promo UITexture was null.", "EventId={0}", eventId);
				return;
			}

			promoImageContainer.SetActive(true);
			imageHolder.mainTexture = promoImageTexture;
		}

		/// <summary>
		/// Cells are bound in the order they arrive, not the order they were requested.
		/// </summary>
		private void OnTableCellLoaded(GameObject prefabInstance)
		{
			if (prefabInstance == null)
			{
				classLogger.Error("OnTableCellLoaded", "Could not instantiate CompetitionEventsMainTableCell prefab.", string.Empty);
				return;
			}

			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			CompetitionEventsConfigDataSource configDataSource = feature == null ? null : feature.GetConfigDataSource(eventId);
			if (configDataSource == null)
			{
				classLogger.Warning("OnTableCellLoaded", "Failed to retrieve config data source from feature",
					"EventId={0} Feature={1}", eventId, "feature.UnifiedClient.CompetitionEvents");
				return;
			}

			CompetitionEventsMainTableCell tableCell = prefabInstance.GetComponent<CompetitionEventsMainTableCell>();
			if (tableCell == null)
			{
				classLogger.Error("OnTableCellLoaded", "CompetitionEventsMainPopup missing required play scripts.", string.Empty);
				return;
			}

			// bookeeping prefab instances to allow them to be recycled later
			tableDataCells.Add(tableCell.gameObject);

			// add index to cell name to differentiate game objects in editor
			prefabInstance.name = string.Format("{0:D3}_{1}", tableDataCells.Count, prefabInstance.name);

			tableCell.eventId = eventId;
			// After the Add, Count is this cell's 1-based position: the first cell is named 001_
			// plus its name and gets GetTableConfig(0), the second 002_ and GetTableConfig(1).
			tableCell.UpdateFromDictionary(configDataSource.GetTableConfig(tableDataCells.Count - 1));
			// Removing before adding leaves exactly one handler from this popup, even if a reused
			// pooled cell still has it attached.
			tableCell.ButtonPressed -= OnTableCellButtonPressed;
			tableCell.ButtonPressed += OnTableCellButtonPressed;
			// The grid is repositioned after every arrival so the cells are laid out as they come
			// in.
			tableGrid.Reposition();
		}

		/// <summary>
		/// Binds rules-and-prizes data; called both with a cached source and with a freshly
		/// requested one.
		/// </summary>
		public void InitializeAdditionalInfo(CompetitionEventsAdditionalDataSource dataSource)
		{
			additionalInfoDataBinder.InitWithDictionary(dataSource.rawData);
		}

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		/// <summary>
		/// Cleans up, returns every pooled cell to the PrefabPoolManager and drops the list. The
		/// result carries 1 when the popup was closed through cancel, else 0.
		/// </summary>
		protected override PopupDismissedEventArgs OnDismissed()
		{
			DoCleanup();

			foreach (GameObject tableCell in tableDataCells)
			{
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(tableCell);
			}
			tableDataCells = null;

			return new PopupDismissedEventArgs(cancelled ? 1 : 0);
		}

		/// <summary>
		/// Releases everything the popup holds outside itself: the promo image subscription,
		/// pending rules and leaderboard requests, outstanding pool requests, the delayed Dismiss,
		/// the static PlayerJoinedTable subscription and the spinner. Each step tolerates having
		/// nothing to release, so it may run more than once.
		/// </summary>
		private void DoCleanup()
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature != null)
			{
				CompetitionEventsConfigDataSource configDataSource = feature.GetConfigDataSource(eventId);
				if (configDataSource != null)
				{
					configDataSource.PromoImageLoaded -= OnPromoImageLoaded;
				}
			}

			if (additionalInfoRequester != null)
			{
				additionalInfoRequester.CancelRequest();
				additionalInfoRequester = null;
			}

			if (leaderboardDataRequester != null)
			{
				leaderboardDataRequester.CancelRequest();
				leaderboardDataRequester = null;
			}

			// The pool singleton is checked first because it may already be invalid when this runs
			// during destruction.
			if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
			{
				BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
			}

			CasinoUtility.CancelInvokeByRequester(delayedInvocationObject);

			// TableState.PlayerJoinedTable is static, so the handler must be removed or the event
			// would keep reaching this popup after it closes.
			TableState.PlayerJoinedTable -= OnPlayerJoinedTable;

			StopSpinner();
		}

		#endregion

		#region button event handler

		/// <summary>
		/// While the rules view is open, cancel acts as back: it rebinds the main config, returns
		/// to the event view and keeps the popup open. Only from the event view does it mark the
		/// popup cancelled and dismiss it.
		/// </summary>
		private void OnCancelButtonPressed()
		{
			if (!eventContent.activeSelf || eventRulesContent.activeSelf)
			{
				SendButtonStat(ZTrackConst.Kingdom.rules_prizes, ZTrackConst.Phylum.cancel, ZTrackConst.Genus.close);
				CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
				CompetitionEventsConfigDataSource configDataSource = feature == null ? null : feature.GetConfigDataSource(eventId);
				if (configDataSource == null)
				{
					classLogger.Warning("OnCancelButtonPressed", "Failed to retrieve competition events feature and/or config data source.", "EventId={0}", eventId);
				}
				else
				{
					mainConfigDataBinder.InitWithDictionary(configDataSource.rawData);
				}

				ToggleContent(false);
			}
			else
			{
				cancelled = true;
				Dismiss();
			}
		}

		/// <summary>
		/// Rules data comes from the feature cache when present. Otherwise one request is sent, and
		/// presses while it is pending do nothing because additionalInfoRequester is not null.
		/// </summary>
		private void OnAdditionalInfoPressed()
		{
			SendButtonStat(ZTrackConst.Kingdom.event_screen, ZTrackConst.Phylum.rules_prizes, ZTrackConst.Genus.click);

			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature == null)
			{
				classLogger.Error("OnAdditionalInfoPressed", "Required feature is not loaded yet", "feature={0}", "feature.UnifiedClient.CompetitionEvents");
				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				return;
			}

			CompetitionEventsAdditionalDataSource dataSource = feature.GetAdditionalInfoDataSource(eventId);
			if (dataSource != null)
			{
				InitializeAdditionalInfo(dataSource);
				ToggleContent(true);
			}
			else if(additionalInfoRequester == null)
			{
				StartSpinner(rulesAndPrizesButton);
				additionalInfoRequester = new CompetitionEventsAdditionalInfoAjaxHandler(eventId);
				additionalInfoRequester.SendRequest(
					OnAdditionalInfoRequestSuccess,
					OnAdditionalInfoRequestFailure);
			}
		}

		/// <summary>
		/// Caches the data in the feature so the next press skips the request, shows it in the
		/// rules view and clears the requester so a new request can be made.
		/// </summary>
		private void OnAdditionalInfoRequestSuccess(CompetitionEventsAdditionalDataSource dataSource)
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature != null)
			{
				feature.AddAdditionalInfoDataSource(eventId, dataSource);
			}

			StopSpinner();
			InitializeAdditionalInfo(dataSource);
			ToggleContent(true);
			additionalInfoRequester = null;
		}

		/// <summary>
		/// The rules view still opens, showing the ZLocalize result for the error key, and the
		/// requester is cleared so the user can retry.
		/// </summary>
		private void OnAdditionalInfoRequestFailure()
		{
			StopSpinner();
			rulesAndPrizesInfoText.text = "competition.events.error.body.text".ZLocalize();
			ToggleContent(true);
			additionalInfoRequester = null;
			CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
		}

		private void OnTableCellButtonPressed(string identifier, object args)
		{
			switch (identifier)
			{
				case PlayButtonName:
					OnPlayButtonClicked();
					break;
				case BuyChipsGoldButtonName:
				{
					// After the first BuyChipsGold press sets the flag, further presses of that
					// button are ignored while it stays set.
					if (BuyPageRequestInFlight)
					{
						return;
					}
					BuyPageRequestInFlight = true;
					OnBuyChipsGoldButtonClicked();
					break;
				}
				case SkipRoundButtonName:
					OnSkipButtonPressed(args);
					break;
			}
		}

		/// <summary>
		/// PrepareToPlay runs before JoinTournament so that cleanup is done and the join listener
		/// and fallback dismissal are in place before the join is requested.
		/// </summary>
		public void OnPlayButtonClicked()
		{
			CompetitionEventsMainUIFeature mainUIFeature = CasinoApp.instance.features.GetCached<CompetitionEventsMainUIFeature>();
			if (mainUIFeature == null)
			{
				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				return;
			}

			PrepareToPlay();
			mainUIFeature.JoinTournament(eventId);
		}

		/// <summary>
		/// Hides the close button and event content and waits to close: the popup dismisses on
		/// PlayerJoinedTable or after the 3000 delay given to InvokeAfterDelay, whichever comes
		/// first. DoCleanup runs first so that an earlier subscription or pending Dismiss is
		/// removed rather than doubled.
		/// </summary>
		private void PrepareToPlay()
		{
			DoCleanup();
			closeButtonGameObject.SetActive(false);
			eventContent.SetActive(false);
			TableState.PlayerJoinedTable += OnPlayerJoinedTable;
			CasinoUtility.InvokeAfterDelay(delayedInvocationObject, 3000, Dismiss);
		}

		// joined after backend gave us the "sitJoined" socket message
	    private void OnPlayerJoinedTable(Wellezo.Casino.Platform.SmartFox.Packets.Response.SitJoined sitJoined)
	    {
	        Dismiss();
	    }

	    /// <summary>
	    /// Starts buy-page tracking, counts the click, then routes to BuyPage with
	    /// destinationRequestor set to table_selector.
	    /// </summary>
	    public void OnBuyChipsGoldButtonClicked()
		{
			BuyPageStatTrackManager.instance.StartTimer();
			BuyPageStatTrackManager.instance.ZtrackPhylumName = ZTrackConst.Kingdom.event_screen.ToString();
			ZTrackPhpWrapper.instance.AppendCounter("purchases", null, "store",
				ZTrackConst.Kingdom.event_screen.ToString(), "none", null, "click",
				null, null);
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("destinationRequestor", "table_selector");
			PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(args));
		}

		/// <summary>
		/// Does nothing without the feature. args must be a boxed int round number; null or any
		/// other type makes the unboxing throw, which is logged, and no skip happens. PrepareToPlay
		/// is passed to SkipToRoundWithGold as its callback.
		/// </summary>
		public void OnSkipButtonPressed(object args)
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature == null)
			{
				return;
			}

			int roundToSkipTo;

			try
			{
				roundToSkipTo = (int)args;
			}
			catch (Exception)
			{
				classLogger.Error("OnSkipButtonPressed", "Invalid args received for tournament round skip", string.Empty);
				return;
			}
			BuyIntoShootoutRoundCommand.SkipToRoundWithGold(roundToSkipTo, feature.shootoutConfigId, PrepareToPlay);
		}

		/// <summary>
		/// The button stays disabled and shows a spinner until a success or failure callback. A
		/// newer press cancels the previous request before sending its own.
		/// </summary>
		public void OnLeaderboardButtonPressed()
		{
			SendButtonStat(ZTrackConst.Kingdom.event_screen, ZTrackConst.Phylum.lb_click, ZTrackConst.Genus.click);

			leaderboardButton.enabled = false;

			StartSpinner(leaderboardButton);

			if (leaderboardDataRequester != null)
			{
				leaderboardDataRequester.CancelRequest();
			}

			leaderboardDataRequester = new CompetitionEventsLeaderboardAjaxHandler(eventId);
			leaderboardDataRequester.SendRequest(
				OnLeaderboardDataRetrievedSuccess,
				OnLeaderboardDataRetrievedFailure);
		}

		/// <summary>
		/// Called once the overlay leaderboard popup exists: gives it eventId, subscribes once to
		/// its dismissal and hides the trophy effect while it is shown.
		/// </summary>
		private void OnLeaderboardDisplayed(GameObject popup)
		{
			CompetitionEventsLeaderboardPopup leaderboardPopupScript = popup.GetComponent<CompetitionEventsLeaderboardPopup>();
			if (leaderboardPopupScript == null)
			{
				return;
			}

			leaderboardPopupScript.InitForEventId(eventId);

			leaderboardPopupScript.dismissed -= OnLeaderboardDismissed;
			leaderboardPopupScript.dismissed += OnLeaderboardDismissed;
			SetTrophyEffectVisibility(false);
		}

		/// <summary>
		/// Restores the trophy effect and detaches from the leaderboard popup.
		/// </summary>
		public void OnLeaderboardDismissed(Popup popup, PopupDismissedEventArgs args)
		{
			SetTrophyEffectVisibility(true);
			CompetitionEventsLeaderboardPopup leaderboardPopupScript = popup as CompetitionEventsLeaderboardPopup;
			if (leaderboardPopupScript == null)
			{
				return;
			}

			leaderboardPopupScript.dismissed -= OnLeaderboardDismissed;
		}

		/// <summary>
		/// The spinner matches the widget's size, sits under the widget's transform and uses a
		/// depth 100 above the widget's, so a widget at depth 10 gets a spinner at 110.
		/// </summary>
		private void StartSpinner(UIWidget widget)
		{
			loadingSpinner = new LoadingSpinner(widget.width, widget.height, widget.depth + 100, widget.transform);
			loadingSpinner.Start();
		}

		private void StopSpinner()
		{
			if (loadingSpinner == null)
			{
				return;
			}

			loadingSpinner.Stop();
			loadingSpinner.Dispose();
			loadingSpinner = null;
		}

		#endregion

		/// <summary>
		/// Caches the leaderboard, stores the user's rank in the progress data, then overlays the
		/// leaderboard popup. A missing feature or progress source shows the error popup instead.
		/// </summary>
		private void OnLeaderboardDataRetrievedSuccess(CompetitionEventsLeaderboardDataSource leaderboardDataSource)
		{
			leaderboardButton.enabled = true;

			StopSpinner();

			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature == null)
			{
				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				return;
			}

			feature.AddLeaderboardDataSource(eventId, leaderboardDataSource);

			CompetitionEventsProgressDataSource progressDataSource = feature.GetProgressDataSource(eventId);
			if (progressDataSource == null)
			{
				CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
				return;
			}

			progressDataSource.SetUsersRank(leaderboardDataSource.myRank);
			PopupFactory.instance.OverlayPopup("CompetitionEventsLeaderboardPopup", OnLeaderboardDisplayed, false);
		}

		private void OnLeaderboardDataRetrievedFailure()
		{
			leaderboardButton.enabled = true;

			StopSpinner();

			CompetitionEventErrorCheck.ShowCompetitionEventsErrorPopup();
		}

		/// <summary>
		/// true shows the rules view, hides the event view and the trophy effect and reports a
		/// rules view stat; false does the reverse without a stat.
		/// </summary>
		private void ToggleContent(bool isAdditionalInfoEnabled)
		{
			eventContent.SetActive(!isAdditionalInfoEnabled);
			eventRulesContent.SetActive(isAdditionalInfoEnabled);
			SetTrophyEffectVisibility(!isAdditionalInfoEnabled);
			if (isAdditionalInfoEnabled)
			{
				SendViewStat(ZTrackConst.Kingdom.rules_prizes, ZTrackConst.Genus.view);
			}
		}

		/// <summary>
		/// Rejects a non-positive maximum, which would divide by zero, and a negative score;
		/// otherwise the bar is their ratio, so 30 of 120 gives 0.25.
		/// </summary>
		private void UpdateUserProgressBar(int currentScore, int maxScoreForCurrentLevel)
		{
			if (maxScoreForCurrentLevel <= 0 || currentScore < 0)
			{
				classLogger.Warning("UpdateUserProgressBar", "Invalid player's current score or max score for current level was passed from backend.", "CurrentScore={0} MaxScoreForCurrentLevel={1}", currentScore, maxScoreForCurrentLevel);
				return;
			}

			progressBar.value = (float)currentScore / (float)maxScoreForCurrentLevel;
		}

		/// <summary>
		/// The effect shows only when allowed and the user's level is above zero; without progress
		/// data it is always hidden.
		/// </summary>
		private void SetTrophyEffectVisibility(bool canShow)
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			CompetitionEventsProgressDataSource progressDataSource = feature == null ? null : feature.GetProgressDataSource(eventId);
			if (progressDataSource == null)
			{
				trophyEarnedEffect.SetActive(false);
				return;
			}
			trophyEarnedEffect.SetActive(canShow && progressDataSource.currentUsersLevel > 0);
		}

		/// <summary>
		/// View stats use the event type string as phylum, while button stats take an explicit
		/// phylum. Both report score as value and chips as milestone, and both skip reporting when
		/// the feature is missing.
		/// </summary>
		private void SendViewStat(ZTrackConst.Kingdom kingdom, ZTrackConst.Genus genus)
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature == null)
			{
				classLogger.Warning("SendViewStat", "Failed to retrieve feature", "EventId={0} Feature={1}", this.eventId, "feature.UnifiedClient.CompetitionEvents");
				return;
			}
			string score = feature.GetUserProgressRawScoreAsZTrackString(eventId);
			string eventType = feature.GetEventTypeAsZtrackString(eventId);
			string chips = feature.GetUserChipsAsZTrackString();

			CompetitionEventsFeature.GetEventZTrackReportForId(eventId)
				.KingdomStrict(kingdom)
				.PhylumStrict(eventType)
				.GenusStrict(genus)
				.ValueStrict(score)
				.MilestoneStrict(chips)
				.Report();
		}

		/// <summary>
		/// Same report as SendViewStat, but with the caller's phylum.
		/// </summary>
		private void SendButtonStat(ZTrackConst.Kingdom kingdom, ZTrackConst.Phylum phylum, ZTrackConst.Genus genus)
		{
			CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
			if (feature == null)
			{
				classLogger.Warning("SendButtonStat", "Failed to retrieve feature", "EventId={0} Feature={1}", this.eventId, "feature.UnifiedClient.CompetitionEvents");
				return;
			}

			string chips = feature.GetUserChipsAsZTrackString();
			string score = feature.GetUserProgressRawScoreAsZTrackString(eventId);

			CompetitionEventsFeature.GetEventZTrackReportForId(eventId)
				.KingdomStrict(kingdom)
				.PhylumStrict(phylum)
				.GenusStrict(genus)
				.ValueStrict(score)
				.MilestoneStrict(chips)
				.Report();
		}
	}
}
