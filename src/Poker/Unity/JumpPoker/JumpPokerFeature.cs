/*
 * Runs the Jump poker mode. It holds the chosen stake (minimum buy-in and small blind), stores it
 * per user in local storage, and reconciles it with the "unifiedJump" stake list from
 * TableListFeature. It also handles the jump-related router destinations. Init loads preferences,
 * registers the destinations and a session state-machine handler, then requests the table list;
 * initialization finishes only when that list arrives. Once JoinedJump subscribes to the table
 * state machine, OnGameEvent drives the jump cycle: end of hand requests "jumpNow", which stands a
 * seated user up and calls JoinJumpRoom, with a timed forced jump as the fallback. Idle kicks,
 * bust-outs and failed searches return to the lobby and show a follow-up once LobbyScreen loads.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.GooglePlayAchievements;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Unity.JumpPoker
{
	[CasinoFeature("feature.UnifiedClient.JumpPoker")]
	public class JumpPokerFeature : Feature, IEventListener
	{
		/// <summary>
		/// Picks what ScreenLoadedHandler shows after a return to the lobby. The idle-kick,
		/// failed-search and bust-out handlers set it just before they call ReturnToLobby.
		/// </summary>
		private enum LobbyLoadAction
		{
			ShowFindTableFailed,
			ShowJumpIdleKick,
			ShowBuyPage
		}

		public const string Name = "feature.UnifiedClient.JumpPoker";

		public const string Channel = "JumpPoker";

		public const string JumpNowDestination = "jumpNow";

		public const string WrongDestinationFormat = "JumpPokerFeature: {0} called with destination={1}. Expected={2}";

		/// <summary>
		/// Key of the stake array read from the table list in UpdateJumpTableList.
		/// </summary>
		public const string TableType = "unifiedJump";

		private const string JumpFailedDestination = "FindJumpFailed";

		private const string JumpSitFailPopup = "Jump Sit Failure Banner";

		private const string IdleKickTitle = "jump.table.idlekick.title";

		private const string IdleKickBody = "jump.table.idlekick.body";

		/// <summary>
		/// Fallback for the lever "feature.UnifiedClient.JumpPokerStandDelay". It is the delay
		/// between StandUp and the forced jump.
		/// </summary>
		private const int DefaultJumpNowStandTimeMilliseconds = 3000;

		/// <summary>
		/// Created fresh by InitIdleCheck and disposed in Dispose.
		/// </summary>
		private JumpPokerIdleCheck idleCheck;

		public int numTimesIdle;

		/// <summary>
		/// Buy-in of the current jump stake. It is passed to JoinJumpRoom and is the chip threshold
		/// for canRebuyAtLastStakes and bustedOut.
		/// </summary>
		public long minBuyIn;

		/// <summary>
		/// Backing value for smallBlind; bigBlind is derived from it.
		/// </summary>
		private long internalSmallBlind;

		/// <summary>
		/// Starts as EmptyCancelable, so Dispose can cancel it even if Init never ran. It holds the
		/// pending TableListFeature request until Dispose cancels and clears it.
		/// </summary>
		private ICancelable tableListFeatureRequest;

		/// <summary>
		/// Set when a jumpNow request is handled and cleared by the JoinJump destination. While it
		/// is set, the sit-failure banner is suppressed.
		/// </summary>
		public bool isJumpingToAnotherTable;

		/// <summary>
		/// True from StandUp until a stand or sit-out event, a new hand without the user, or the
		/// timer forces the jump. It stops a repeated jumpNow from standing up again, and it makes
		/// ForceJumpIfStillSeated do nothing once it is cleared.
		/// </summary>
		private bool isWaitingForStandUp;

		private int jumpNowStandUpMaxAllowedTimeMilliseconds;

		/// <summary>
		/// Reason text for ShowFindTableFailurePopup. It is taken from FindJumpFailed data only on
		/// the immediate-popup path and is emptied after every popup.
		/// </summary>
		private string jumpFailureReason;

		/// <summary>
		/// Limits the sit-failure banner to one showing per joined table;
		/// HandleJumpTableJoinedDestination resets it.
		/// </summary>
		private bool didShowSitFailureBanner;

		private LobbyLoadAction currentLoadAction;

		/// <summary>
		/// Maps each stake's buy-in to its small blind. UpdateJumpTableList rebuilds it; a repeated
		/// buy-in keeps the last small blind seen.
		/// </summary>
		public Dictionary<long, long> jumpTableList { get; private set; }

		/// <summary>
		/// True while the stake came from config defaults or was chosen automatically. Only while
		/// it is true does UpdateJumpTableList raise minBuyIn to a higher affordable stake.
		/// </summary>
		public bool isUsingDefaultValues { get; private set; }

		public long smallBlind
		{
			get
			{
				return this.internalSmallBlind;
			}
			set
			{
				// Every assignment clears the flag. Code that assigns a stake but wants to keep it
				// marked as default must set the flag back to true afterwards, as LoadPreferences
				// and UpdateJumpTableList do.
				this.isUsingDefaultValues = false;
				this.internalSmallBlind = value;
			}
		}

		public long bigBlind
		{
			get
			{
				// For example, a small blind of 50 gives a big blind of 100.
				return 2L * this.internalSmallBlind;
			}
		}

		public bool canRebuyAtLastStakes
		{
			get
			{
				// With 5000 chips and minBuyIn 4000 this returns true; with 3999 chips it returns
				// false. Missing poker user data counts as unable to rebuy.
				PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
				if (pokerUserData == null)
				{
					Singleton<Log>.instance.Error("JumpPokerFeature.get_canRebuyAtLastStakes encountered invalid poker user data instance, user cannot buy in at last stakes");
					return false;
				}
				return pokerUserData.totalChips >= this.minBuyIn;
			}
		}

		public bool bustedOut
		{
			get
			{
				// This is the complement of canRebuyAtLastStakes, except that missing user data
				// counts as busted. A user holding exactly minBuyIn chips is not busted.
				PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
				if (pokerUserData == null)
				{
					Singleton<Log>.instance.Error("JumpPokerFeature.get_bustedOut encountered invalid poker user data instance, busted out");
					return true;
				}
				return pokerUserData.totalChips < this.minBuyIn;
			}
		}

		public JumpPokerFeature()
		{
			this.jumpFailureReason = string.Empty;
			this.tableListFeatureRequest = EmptyCancelable.Instance;
		}

		/// <summary>
		/// LoadPreferences runs before the table-list request, so UpdateJumpTableList starts from
		/// the stored stake and the correct isUsingDefaultValues.
		/// </summary>
		protected override void Init()
		{
			this.isWaitingForStandUp = false;
			this.jumpTableList = new Dictionary<long, long>();
			this.jumpNowStandUpMaxAllowedTimeMilliseconds = CasinoApp.instance.levers.Get("feature.UnifiedClient.JumpPokerStandDelay", DefaultJumpNowStandTimeMilliseconds);
			this.InitIdleCheck();
			this.LoadPreferences();
			this.AddDestinationHandlers();
			this.tableListFeatureRequest = CasinoApp.instance.features.Request<TableListFeature>(new Action<TableListFeature>(this.OnTableListRetrieved), false);
		}

		/// <summary>
		/// Disposes any earlier instance first, so a repeated Init does not leave one undisposed.
		/// </summary>
		private void InitIdleCheck()
		{
			if (this.idleCheck != null)
			{
				this.idleCheck.Dispose();
				this.idleCheck = null;
			}
			this.idleCheck = new JumpPokerIdleCheck();
		}

		/// <summary>
		/// Saving first stores the current stake. SavePreferences also clears isUsingDefaultValues,
		/// so after a save the next LoadPreferences treats even an automatically chosen stake as
		/// user-chosen, and no longer raises it.
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			this.SavePreferences();
			if (this.tableListFeatureRequest != null)
			{
				this.tableListFeatureRequest.Cancel();
				this.tableListFeatureRequest = null;
			}
			this.RemoveDestinationHandlers();
			if (this.idleCheck != null)
			{
				this.idleCheck.Dispose();
				this.idleCheck = null;
			}
			base.Dispose(isDisposing);
		}

		/// <summary>
		/// The presence of "jump.MinBuyIn" alone decides between stored values and config defaults.
		/// </summary>
		private void LoadPreferences()
		{
			ILocalStorage localStorage = LocalStorage.instance;
			if (localStorage == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.LoadPreferences encountered invalid local storage, aborting");
				return;
			}
			LobbyConfig lobbyConfig = ScriptableObjectSingleton<LobbyConfig>.instance;
			if (localStorage.HasKeyForUser("jump.MinBuyIn"))
			{
				this.minBuyIn = localStorage.GetLongForUser("jump.MinBuyIn", lobbyConfig.defaultJumpMinimumBuyIn);
				this.smallBlind = localStorage.GetLongForUser("jump.SmallBlind", lobbyConfig.defaultJumpSmallBlind);
				// Redundant after the smallBlind setter, but it keeps the stored branch explicit.
				this.isUsingDefaultValues = false;
				return;
			}
			this.minBuyIn = lobbyConfig.defaultJumpMinimumBuyIn;
			this.smallBlind = lobbyConfig.defaultJumpSmallBlind;
			// Must come after the smallBlind assignment, because the setter clears the flag.
			this.isUsingDefaultValues = true;
		}

		public void SavePreferences()
		{
			ILocalStorage localStorage = LocalStorage.instance;
			if (localStorage == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.SavePreferences encountered invalid local storage, aborting");
				return;
			}
			this.isUsingDefaultValues = false;
			localStorage.SetLongForUser("jump.MinBuyIn", this.minBuyIn);
			localStorage.SetLongForUser("jump.SmallBlind", this.smallBlind);
		}

		/// <summary>
		/// Initialization completes only after the stake list has been reconciled against the
		/// user's chips.
		/// </summary>
		private void OnTableListRetrieved(TableListFeature feature)
		{
			this.UpdateJumpTableList(feature);
			this.FinishInitialization(true);
		}

		/// <summary>
		/// Caps automatic stakes at totalChips times the configured ratio. While still on defaults,
		/// it moves minBuyIn to the highest affordable stake above it, regardless of list order.
		/// Example: 10000 chips, ratio 0.2, cap 2000, stakes 500/1000/5000, start 500. The stake
		/// 1000 is chosen, 5000 is over the cap, and foundMinBuyIn becomes true when the 1000 entry
		/// is processed.
		/// </summary>
		public void UpdateJumpTableList(TableListFeature feature)
		{
			if (feature == null)
			{
				Singleton<Log>.instance.Error("TableListFeature null in JumpPokerFeature updateMinimumBuyIn.");
				return;
			}
			// If the user or the poker data is missing, the cap falls back to the config default
			// buy-in.
			long affordableCap = ScriptableObjectSingleton<LobbyConfig>.instance.defaultJumpMinimumBuyIn;
			if (CasinoApp.instance.user == null)
			{
				Singleton<Log>.instance.Error("CasinoApp.instance.user null in JumpPokerFeature UpdateMinimumBuyIn");
			}
			else
			{
				PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
				if (pokerUserData == null)
				{
					Singleton<Log>.instance.Error("CasinoApp.instance.user.userData null/not PokerUserData in JumpPokerFeature UpdateMinimumBuyIn");
				}
				else
				{
					// The cast truncates the fractional product toward zero.
					affordableCap = (long)(pokerUserData.totalChips * ScriptableObjectSingleton<LobbyConfig>.instance.defaultJumpPlayerChipsMaxBuyInRatio);
				}
			}
			// Cleared before parsing. If the stake array is missing, the map stays empty and the
			// stake is left unchanged.
			this.jumpTableList.Clear();
			bool foundMinBuyIn = false;
			long stakeBuyIn = ScriptableObjectSingleton<LobbyConfig>.instance.defaultJumpMinimumBuyIn;
			long stakeSmallBlind = ScriptableObjectSingleton<LobbyConfig>.instance.defaultJumpSmallBlind;
			List<object> list = feature.TableList.GetArray("unifiedJump");
			if (list == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.UpdateJumpTableList could not retrieve stake list for Jump");
				return;
			}
			foreach (object current in list)
			{
				CheckableDictionary checkableDictionary = new CheckableDictionary(current as Dictionary<string, object>);
				stakeBuyIn = checkableDictionary.GetLongStrict("buyIn");
				stakeSmallBlind = checkableDictionary.GetLongStrict("smBlind");
				if (this.isUsingDefaultValues && stakeBuyIn <= affordableCap && stakeBuyIn > this.minBuyIn)
				{
					this.minBuyIn = stakeBuyIn;
					this.smallBlind = stakeSmallBlind;
					// The smallBlind setter just cleared the flag. It is restored so later entries
					// in the same loop can still raise the stake.
					this.isUsingDefaultValues = true;
				}
				if (this.minBuyIn == stakeBuyIn)
				{
					foundMinBuyIn = true;
				}
				this.jumpTableList[stakeBuyIn] = stakeSmallBlind;
			}
			// If the current buy-in is not in the list, fall back to the last list entry. If the
			// list is empty, fall back to the config defaults, since stakeBuyIn and stakeSmallBlind keep their
			// starting values.
			if (!foundMinBuyIn)
			{
				Singleton<Log>.instance.Warning("Minimum Jump buyin value ({0}) is no longer valid in UpdateJumpTableList. Resetting to last valid value received: {1}", new object[]
				{
					this.minBuyIn,
					stakeBuyIn
				});
				this.minBuyIn = stakeBuyIn;
				this.smallBlind = stakeSmallBlind;
				// The fallback stake is marked as default again, so the next update may raise it.
				this.isUsingDefaultValues = true;
			}
		}

		/// <summary>
		/// Registers five destinations and follows session changes, so JoinedJump stays attached to
		/// the current session's state machine. If no session exists yet, HandleNewSmartfoxSession
		/// attaches it later.
		/// </summary>
		private void AddDestinationHandlers()
		{
			PokerRouter router = Singleton<PokerRouter>.instance;
			router.AddDestination("FindJumpFailed", new PokerRouter.DestinationDelegate(this.HandleJumpFailedDestination));
			router.AddDestination("JoinJump", new PokerRouter.DestinationDelegate(this.HandleJumpTableJoinedDestination));
			router.AddDestination("JumpIdleKick", new PokerRouter.DestinationDelegate(this.HandleJumpIdleKickDestination));
			router.AddDestination("JumpBustOut", new PokerRouter.DestinationDelegate(this.HandleBustOutDestination));
			router.AddDestination("jumpNow", new PokerRouter.DestinationDelegate(this.HandleJumpNowDestination));
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession += new SmartfoxConnectionManager.NewActiveSessionHandler(this.HandleNewSmartfoxSession);
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession != null && pokerSession.stateMachine != null)
			{
				pokerSession.stateMachine.globalEventHandler += new State.EventHandler(this.JoinedJump);
				return;
			}
			Singleton<Log>.instance.Warning("null active session or statemachine, will register session listeners upon new session");
		}

		/// <summary>
		/// Also detaches the lobby-load handler in case a lobby return is still pending, and the
		/// table subscription made in JoinedJump. ScreenManager is touched only while its instance
		/// is valid.
		/// </summary>
		private void RemoveDestinationHandlers()
		{
			PokerRouter router = Singleton<PokerRouter>.instance;
			router.RemoveDestination("FindJumpFailed");
			router.RemoveDestination("JoinJump");
			router.RemoveDestination("JumpIdleKick");
			router.RemoveDestination("JumpSitFailure");
			router.RemoveDestination("JumpBustOut");
			router.RemoveDestination("jumpNow");
			if (BehaviorSingleton<ScreenManager>.IsInstanceValid())
			{
				BehaviorSingleton<ScreenManager>.instance.onScreenLoaded -= new ScreenManager.ScreenLoad(this.ScreenLoadedHandler);
			}
			PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached != null && cached.tableStateMachine != null)
			{
				cached.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession != null && pokerSession.stateMachine != null)
			{
				pokerSession.stateMachine.globalEventHandler -= new State.EventHandler(this.JoinedJump);
			}
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= new SmartfoxConnectionManager.NewActiveSessionHandler(this.HandleNewSmartfoxSession);
		}

		/// <summary>
		/// Reacts only to the "JoinJump" event key. It registers this feature as the table state
		/// machine's listener, which is how OnGameEvent starts receiving table events.
		/// </summary>
		private void JoinedJump(State requestingState, string eventKey, object eventData)
		{
			if (eventKey.Equals("JoinJump"))
			{
				PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
				if (cached != null && cached.tableStateMachine != null)
				{
					cached.tableStateMachine.SubscribeToAllEvents(this);
					return;
				}
				Singleton<Log>.instance.Channel("JumpPoker", "TableFeature or it's state machine is null when trying to join a jump table", new object[0]);
			}
		}

		/// <summary>
		/// Marks the jump as finished by clearing all three jump flags. It then adopts the joined
		/// table's small blind, which also clears isUsingDefaultValues. The payload must be a
		/// CheckableDictionary carrying "maxPlayers". Navigation is requested only when the table
		/// screen is not already showing.
		/// </summary>
		private void HandleJumpTableJoinedDestination(string destination, object data)
		{
			if (destination != "JoinJump")
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.HandleJumpTableJoinedDestination called with destination={0}, expected={1}, aborting", new object[]
				{
					destination,
					"JoinJump"
				});
				return;
			}
			if (!(data is CheckableDictionary))
			{
				Singleton<Log>.instance.Error("JumpPokerFeature: HandleJumpTableJoinedDestination called with no checkable dictionary", new object[0]);
				return;
			}
			this.isJumpingToAnotherTable = false;
			this.isWaitingForStandUp = false;
			this.didShowSitFailureBanner = false;
			PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null || cached.table.config == null)
			{
				Singleton<Log>.instance.Channel("JumpPoker", "TableFeature or it's table config machine is null when trying to join a jump table", new object[0]);
				return;
			}
			this.smallBlind = cached.table.config.smallBlind;
			int intStrict = (data as CheckableDictionary).GetIntStrict("maxPlayers");
			if (!BehaviorSingleton<ScreenManager>.instance.AtTableScreen())
			{
				Singleton<PokerRouter>.instance.JoinTable(intStrict);
			}
		}

		private void HandleJumpIdleKickDestination(string destination, object data)
		{
			if (destination != "JumpIdleKick")
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.HandleJumpIdleKickDestination called with destination={0}, expected={1}, aborting", new object[]
				{
					destination,
					"JumpIdleKick"
				});
				return;
			}
			// Recorded before ReturnToLobby so the idle-kick popup shows once LobbyScreen loads.
			this.currentLoadAction = LobbyLoadAction.ShowJumpIdleKick;
			this.ReturnToLobby();
		}

		private void HandleJumpFailedDestination(string destination, object data)
		{
			if (destination != "FindJumpFailed")
			{
				Singleton<Log>.instance.Error("JumpPokerFeature_Internal.HandleJumpFailedDestination called with destination={0}, expected={1}, aboarting", new object[]
				{
					destination,
					"FindJumpFailed"
				});
				return;
			}
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			// With no poker session or roomId 1, the popup shows at once, using the data's text as
			// the reason. Otherwise the popup waits for the lobby, and the reason is not taken
			// from data.
			if (pokerSession == null || pokerSession.roomId == 1)
			{
				this.jumpFailureReason = ((data != null) ? data.ToString() : string.Empty);
				this.ShowJumpErrorPopup();
				return;
			}
			this.currentLoadAction = LobbyLoadAction.ShowFindTableFailed;
			this.ReturnToLobby();
		}

		private void HandleBustOutDestination(string destination, object data)
		{
			if (destination != "JumpBustOut")
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.HandleBustOutDestination called with destination={0}, expected={1}, aborting", new object[]
				{
					destination,
					"JumpBustOut"
				});
				return;
			}
			// Leads to the BuyPage request once LobbyScreen loads.
			this.currentLoadAction = LobbyLoadAction.ShowBuyPage;
			this.ReturnToLobby();
		}

		/// <summary>
		/// Decides how to leave the current table. With roomId 1, or when the user is not seated,
		/// it jumps immediately. A request that arrives while a stand-up is pending is ignored.
		/// Otherwise it stands up and waits for the stand or sit-out event to jump, with
		/// ForceJumpIfStillSeated as the timed fallback.
		/// </summary>
		private void HandleJumpNowDestination(string destination, object data)
		{
			if (destination != "jumpNow")
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.HandleJumpNowDestination called with destination={0}, expected={1}, aborting", new object[]
				{
					destination,
					"jumpNow"
				});
				return;
			}
			SmartfoxSession activeSession = Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if (activeSession == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.HandleJumpNowDestination encountered invalid sfx session, aborting");
				return;
			}
			// Set before the branches, so it holds even when the request is ignored for a pending
			// stand-up.
			this.isJumpingToAnotherTable = true;
			if (activeSession.roomId == 1)
			{
				this.DoJump();
				return;
			}
			if (this.isWaitingForStandUp)
			{
				return;
			}
			PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null || !cached.table.isUserSeated)
			{
				this.DoJump();
				return;
			}
			this.isWaitingForStandUp = true;
			cached.StandUp();
			CasinoUtility.InvokeAfterDelay(this, this.jumpNowStandUpMaxAllowedTimeMilliseconds, new InvocationHandler(this.ForceJumpIfStillSeated));
		}

		/// <summary>
		/// Joins using whatever stake smallBlind and minBuyIn hold at the moment of the call.
		/// </summary>
		private void DoJump()
		{
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.DoJump encountered invalid poker session, aborting");
				return;
			}
			pokerSession.JoinJumpRoom(this.smallBlind, this.minBuyIn);
		}

		/// <summary>
		/// If a stand event or a new hand already cleared the flag and jumped, nothing happens
		/// here, which avoids a second JoinJumpRoom.
		/// </summary>
		private void ForceJumpIfStillSeated()
		{
			if (this.isWaitingForStandUp)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature: Failed to stand up and jump. Force jumping now.", new object[0]);
				this.isWaitingForStandUp = false;
				this.DoJump();
			}
		}

		/// <summary>
		/// Acts only on tables whose game type is Jump. Every event not named in the switch falls
		/// through to the sit-failure banner check.
		/// </summary>
		public void OnGameEvent(string name, CheckableDictionary dictionary)
		{
			PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null)
			{
				Singleton<Log>.instance.Channel("JumpPoker", "JumpPokerFeature: Got a gameEvent={0}, but there is no loaded table feature", new object[]
				{
					name
				});
				return;
			}
			if (cached.table.config == null || cached.table.config.gameType != TableConfiguration.GameType.Jump)
			{
				return;
			}
			switch (name)
			{
			case "PokerOnWinners":
			case "PokerOnDefaultWinner":
				this.CheckForUnlockAchievement();
				return;
			case "PokerOnUserStand":
			case "PokerOnUserSatOut":
				this.HandleUserStand();
				return;
			case "PokerOnHandDealt":
				this.HandleNewHandDealt();
				return;
			case "PokerOnClearTable":
				this.HandleEndOfHand();
				return;
			default:
				this.ShowFailureBannerIfStanding();
				return;
			}
		}

		/// <summary>
		/// Does not check isWaitingForStandUp, so any stand or sit-out on a jump table starts a
		/// jump.
		/// </summary>
		private void HandleUserStand()
		{
			this.isWaitingForStandUp = false;
			this.DoJump();
		}

		/// <summary>
		/// A hand dealt without the user in it triggers an immediate jump. Clearing the flag first
		/// keeps the pending timer from jumping again.
		/// </summary>
		private void HandleNewHandDealt()
		{
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (!cached.table.isUserInHand)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature: User is stuck spectating a jump table. Force jumping now", new object[0]);
				this.isWaitingForStandUp = false;
				this.DoJump();
			}
		}

		/// <summary>
		/// A default winner takes precedence over the winner list. The achievement is reported at
		/// most once per call and only while logged in to Google Play; the loop stops at the first
		/// winner who is the user either way.
		/// </summary>
		private void CheckForUnlockAchievement()
		{
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null)
			{
				Singleton<Log>.instance.Warning("JumpPokerFeature_Internal.CheckForUnlockAchievement received a null pokertablefeature. Achievement will not attempt to unlock.", new object[0]);
				return;
			}
			if (cached.table.defaultWinner != null)
			{
				PlayerData playerBySeat = cached.table.GetPlayerBySeat(cached.table.defaultWinner.seatNumber);
				if (playerBySeat != null && playerBySeat.IsUser())
				{
					GooglePlayUser googlePlayUser = Singleton<GooglePlayUser>.instance;
					if (googlePlayUser.IsLoggedIn)
					{
						JumpPokerAchievement achievement = new JumpPokerAchievement();
						googlePlayUser.ReportAchievement(achievement);
					}
				}
			}
			else if (cached.table.winnerList != null)
			{
				for (int i = 0; i < cached.table.winnerList.Count; i++)
				{
					PlayerData playerBySeat = cached.table.GetPlayerBySeat(cached.table.winnerList[i].seatNumber);
					if (playerBySeat != null && playerBySeat.IsUser())
					{
						GooglePlayUser googlePlayUser = Singleton<GooglePlayUser>.instance;
						if (googlePlayUser.IsLoggedIn)
						{
							JumpPokerAchievement achievement = new JumpPokerAchievement();
							googlePlayUser.ReportAchievement(achievement);
							break;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each cleared table on a jump table starts the next jump through the router, so it passes
		/// through HandleJumpNowDestination.
		/// </summary>
		private void HandleEndOfHand()
		{
			JumpFlow.JumpStartedFromEndOfHand();
			Singleton<PokerRouter>.instance.RequestDestination("jumpNow", null);
		}

		private void ShowFailureBannerIfStanding()
		{
			if (this.didShowSitFailureBanner)
			{
				return;
			}
			PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.table == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature: Received a game event, but there is no TableFeature", new object[0]);
				return;
			}
			// The banner shows only when the user is not seated during a hand in progress and is
			// not in the middle of a jump.
			if (!cached.table.isUserSeated && cached.table.isHandInProgress && !this.isJumpingToAnotherTable)
			{
				Singleton<PopupFactory>.instance.CreatePopup("Jump Sit Failure Banner", null, true);
				this.didShowSitFailureBanner = true;
			}
		}

		/// <summary>
		/// Subscribes before JoinLobby so the LobbyScreen load cannot be missed. Without a poker
		/// session nothing is subscribed, and the chosen load action is never shown.
		/// </summary>
		private void ReturnToLobby()
		{
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession == null)
			{
				Singleton<Log>.instance.Error("JumpPokerFeature.ReturnToLobby encountered invalid poker session, aborting");
				return;
			}
			BehaviorSingleton<ScreenManager>.instance.onScreenLoaded += new ScreenManager.ScreenLoad(this.ScreenLoadedHandler);
			pokerSession.JoinLobby();
		}

		private void ScreenLoadedHandler(string screenName, bool loadSuccess)
		{
			// Other screens are ignored and the handler stays subscribed until LobbyScreen loads.
			if (screenName != "LobbyScreen")
			{
				return;
			}
			// Unsubscribed before the success check, so a failed lobby load drops the pending
			// action.
			BehaviorSingleton<ScreenManager>.instance.onScreenLoaded -= new ScreenManager.ScreenLoad(this.ScreenLoadedHandler);
			if (!loadSuccess)
			{
				return;
			}
			switch (this.currentLoadAction)
			{
			case LobbyLoadAction.ShowFindTableFailed:
				this.ShowJumpErrorPopup();
				return;
			case LobbyLoadAction.ShowJumpIdleKick:
				Singleton<PopupFactory>.instance.CreateOneButtonErrorPopup("jump.table.idlekick.title".ZLocalize(), "jump.table.idlekick.body".ZLocalize());
				return;
			case LobbyLoadAction.ShowBuyPage:
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				// Tells the buy page the request came from a jump bust-out.
				dictionary.Add("destinationRequestor", "jump_bust_out");
				Singleton<PokerRouter>.instance.RequestDestination("BuyPage", new CheckableDictionary(dictionary));
				return;
			}
			default:
				return;
			}
		}

		private void ShowJumpErrorPopup()
		{
			Singleton<PokerRouter>.instance.ShowFindTableFailurePopup(this.jumpFailureReason);
			// Emptied after showing, so a later popup on the lobby path does not reuse an old
			// reason.
			this.jumpFailureReason = string.Empty;
		}

		/// <summary>
		/// Moves JoinedJump from the old session's state machine to the new one. Sessions that are
		/// not PokerSession, or have no state machine, are skipped.
		/// </summary>
		private void HandleNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			PokerSession oldPokerSession = oldSession as PokerSession;
			PokerSession newPokerSession = newSession as PokerSession;
			if (oldPokerSession != null && oldPokerSession.stateMachine != null)
			{
				oldPokerSession.stateMachine.globalEventHandler -= new State.EventHandler(this.JoinedJump);
			}
			if (newPokerSession != null && newPokerSession.stateMachine != null)
			{
				newPokerSession.stateMachine.globalEventHandler += new State.EventHandler(this.JoinedJump);
			}
		}
	}
}
