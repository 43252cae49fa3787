/*
 * Drives one seat's chiclet on the poker table. Every table state-machine event, a new seat
 * number, and the leagues feature finishing loading all lead into StateChange. StateChange rereads
 * the shared table model and updates the fade and scale, chip count, all-in effect, win animation
 * and banner, and turn countdown. Nothing updates until a seat number other than -1 is set and the
 * table feature is cached. Flags kept between events, such as wasHandInProgress, startOfTurn,
 * turnHasStarted, userActedThisTurn and betActionCount, let each event be compared with the last
 * one to spot a new hand, a new turn or a bet action. For the user's own seat, coroutines play an
 * alert and later fire a timeout event back into the state machine.
 */
#define CASINO_LOG
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.Features.PlayerPreferences;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Chat;
using Wellezo.Poker.UI.Screens;

using Wellezo.Casino.StateMachine;

using PokerPlayer = Wellezo.Poker.Player.PlayerData;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet 
{
	/// <summary>
	/// Forwards its seat manager and seat number to childListeners, and refreshes its whole display
	/// from the table model on every game event it receives.
	/// </summary>
	public class PlayerChiclet : SeatNumberListener, IEventListener
	{
		/// <summary>
		/// Log channel name for this class's diagnostic messages.
		/// </summary>
		public const string Channel = "PlayerChiclet";
		
		private const string CardDimAnimation = "CardDim";
		/// <summary>
		/// Seconds taken off table.turnTimeout to get the countdown length, so the displayed
		/// countdown and the local timeout end this much earlier than the table timeout.
		/// </summary>
		private const float turnTimeExtra = 2f;
		
		/// <summary>
		/// Picks which all-in effect prefab is requested, and blanks the chips label while the user
		/// was not dealt cards.
		/// </summary>
		[SerializeField] private bool isMainPlayer = false;
		
		public AnimatedCurrencyLabel chipsLabel;
		/// <summary>
		/// Alpha last passed to FadeWidgets; Awake starts it at normalChicletFade.
		/// </summary>
		public float currentChicletFade;
		/// <summary>
		/// Local x offset of the gift; it is negated for left-side seats only while the LeaguesV2
		/// feature is not cached, e.g. 20 becomes -20.
		/// </summary>
		public float chicletGiftXOffset;
		/// <summary>
		/// Scale applied while a win animation plays.
		/// </summary>
		public float largeChicletScale = 1f;
		public float normalChicletScale = 1f;
		/// <summary>
		/// Alpha used for seats out of the hand, and for seats with no win after the hand ends.
		/// </summary>
		public float foldedChicletFade = 0.5f;
		public float normalChicletFade = 1f;
		/// <summary>
		/// Each child gets the same seat manager and seat number this chiclet receives.
		/// </summary>
		public SeatNumberListener[] childListeners;
		
		/// <summary>
		/// First PlayerChicletGift among the children, inactive ones included; if there is none, it
		/// stays null and gift placement is skipped.
		/// </summary>
		private PlayerChicletGift gift;
		private SeatManager seatManager = null;
		private WinAnimationProcessor winAnimationProcessor;
		
		// Teammate display.
		[SerializeField] private FadeableWidgetGroup fadeableWidgetGroup = null;
		
		// Inner chiclet.
		[SerializeField] private InnerPlayerChiclet innerPlayerChiclet = null;
		
		// All in.
		private bool wasAllIn = false;
		
		// Play clarity.
		[SerializeField] private GameObject winnerBannerLabel = null;
		/// <summary>
		/// Stays null when winnerBannerLabel is not set, and then no banner text is ever written.
		/// </summary>
		private UILabel winnerBannerUILabel = null;
		[SerializeField] private GameObject winnerBannerBackground = null;
		
		// Player won animation.
		private Animation animationComponent;
		
		// All in VFX.
		[SerializeField] private GameObject allInVFX = null;
		
		// Countdown timer for bet action.
		[SerializeField] private CountdownTimer countdownTimer = null;
		/// <summary>
		/// Set by StartTurn and cleared when the timer stops, so the countdown is not restarted by
		/// later events in the same turn.
		/// </summary>
		private bool turnHasStarted = false;
		
		// Audio
		[SerializeField] private string checkSound;
		[SerializeField] private string raiseSound;
		[SerializeField] private string foldSound;
		[SerializeField] private string allInSound;
		[SerializeField] private string playerTurnSound;
		[SerializeField] private string timerAlertSound;
		
		// Used to detect the moment when a player takes a bet action.
		private int betActionCount;
		/// <summary>
		/// Cleared at each turn boundary and set once a bet action is seen; while set, the timer
		/// stays stopped.
		/// </summary>
		private bool userActedThisTurn = false;

		/// <summary>
		/// Grows at runtime, because loaders nested inside loaded prefabs are appended so OnDestroy
		/// can unsubscribe from them too.
		/// </summary>
		public List<PrefabLoaderDependency> fadeAnimationLoaders = new List<PrefabLoaderDependency>();
		
		/// <summary>
		/// Fade animations found on loaded prefabs; FadeChiclet plays fade in or fade out on each
		/// one.
		/// </summary>
		private List<PlayerChicletFadeAnimation> fadeAnimations = new List<PlayerChicletFadeAnimation>();

		// This is used to control when we run win animations. We don't want to play
		// win animations more than once per hand. In states like Preview, for example,
		// we can come back to this state over and over for the same hand.
		private bool wasHandInProgress = true;

		// To determine the beginning of a player's turn, for sound purposes.
		private bool startOfTurn = false;
		/// <summary>
		/// Community card count at the previous event; a change means a new street, which counts as
		/// a new turn even for the same seat.
		/// </summary>
		private int activeCommunityCardCount;

		/// <summary>
		/// Handles of the user's timer coroutines; they are null when not running, and each
		/// coroutine checks its own field before acting.
		/// </summary>
		private IEnumerator alertCoroutine = null;
		private IEnumerator timeoutCoroutine = null;

		/// <summary>
		/// Handle of the latest chips-label fade, so dismissing quick chat can stop it.
		/// </summary>
		private IEnumerator chipsLabelFadeCoroutine = null;
		[SerializeField] private float chipsLabelFadeTime = 1f;

		// There are three cases:
		// 1) Plain old showdown (no high hand): NormalWin or BigChip (BigChip Win case: when you win all the value on the given street you will see a banner "Big Chip Win" Wellezo.Poker.UI.ActionState.BigWinner)
		// 2) Plain old showdown (high hand): HighHand or BigChipAndHighHand (BigChipAndHighHande Win case: when a player wins all the value on the given street, you will see a banner "Big And High Hand Win")
		// 3) Default card preserved: NormalWin or DefaultWin
		[Wellezo.Casino.RequireField] public string bigChipWinPrefabName = null;
		[Wellezo.Casino.RequireField] public string highHandPrefabName = null;
		[Wellezo.Casino.RequireField] public string normalWinPrefabName = null;

		/// <summary>
		/// Win type and banner key last shown; HandleWinnersShown restarts animations only when one
		/// of them changes, so repeated events after the same hand do not replay the win.
		/// </summary>
		private WinAnimationProcessor.WinAnimationType currentWinAnimationType = WinAnimationProcessor.WinAnimationType.None;
		private string currentWinnerBannerLocKey;
		/// <summary>
		/// Found in the scene in Awake and may be null; it is subscribed to later, once the seat is
		/// known.
		/// </summary>
		private TableQuickChatController quickChatController;

		/// <summary>
		/// Kept so both feature requests can be cancelled in OnDestroy.
		/// </summary>
		private ICancelable handClarityFeatureRequest = EmptyCancelable.Instance;
		private ICancelable leaguesV2FeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// Caches components, hooks up prefab loaders, requests the pooled all-in effect and the
		/// features, and sets the chiclet to its normal fade and scale.
		/// </summary>
		private void Awake()
		{
			PlayerChicletGift[] g = GetComponentsInChildren<PlayerChicletGift>(true);
			if (g != null && g.Length > 0 && g[0] != null)
			{
				gift = g[0];
			}
			
			Behavior.AssertTrue(fadeableWidgetGroup != null, "Required inspector set fadeableWidgetGroup is null");
			// initally chicklet needs to be faded as per game rule of current turn
			currentChicletFade = normalChicletFade;
			
			// fadeAnimations is still empty here, so this call only fades the widgets and sets the
			// normal scale.
			FadeChiclet(false, normalChicletScale);
			// make the team mate chicklet ready for the first fade in
			fadeableWidgetGroup.SetupWidgets();
			
			Behavior.AssertTrue(innerPlayerChiclet != null, "Required inspector set innerPlayerChiclet is null");
			// The processor is given this chiclet and is stopped and disposed in OnDestroy.
			winAnimationProcessor = new WinAnimationProcessor(this);

			if (fadeAnimationLoaders != null)
			{
				for (int i = 0, count = fadeAnimationLoaders.Count; i < count; i++)
				{
					Behavior.AssertTrue(fadeAnimationLoaders[i] != null, String.Format("Loader dependency #{0} is null on PlayerChicklet for {1}", i, gameObject.name));
					// Every loader reports each prefab it creates to
					// OnPlayerChicletFadeAnimationLoaded.
					fadeAnimationLoaders[i].PrefabCreated += OnPlayerChicletFadeAnimationLoaded;
				}
			}

			if (winnerBannerLabel != null)
			{
				winnerBannerUILabel = winnerBannerLabel.GetComponent<UILabel>();
				Behavior.AssertTrue(winnerBannerUILabel != null, "Missing winner banner UILabel");
			}

			animationComponent = GetComponent<Animation>();

			// The pooled effect arrives through the callback, which stores it hidden; until then
			// allInVFX keeps its inspector value, and AllIn skips it when null.
			BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, isMainPlayer ? "VFX_allin_idle" : "VFX_allin_others",
			transform, delegate(GameObject gameObj) 
			{
				allInVFX = gameObj;
				allInVFX.SetActive(false);
			});

			quickChatController = GameObject.FindObjectOfType<TableQuickChatController>();

			handClarityFeatureRequest = CasinoApp.instance.features.Request<HandClarityFeature>();
			// When LeaguesV2 loads, StateChange runs again so the gift offset reflects that the
			// feature is now present.
			leaguesV2FeatureRequest = CasinoApp.instance.features.Request<LeaguesV2Feature>(OnLeaguesV2FeatureLoaded);

		}
		
		private void OnLeaguesV2FeatureLoaded(LeaguesV2Feature leaguesV2Feature)
		{
			// An empty event name is not the refresh event, so the chips animate rather than snap.
			StateChange(string.Empty);
		}

		private void OnEnable()
		{
			// The reconnect handler stays subscribed even if the table subscription below returns
			// early.
			Singleton<PokerRouter>.instance.ReconnectStarting += OnReconnect;

			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null || tableFeature.tableStateMachine == null)
			{
				Singleton<Log>.instance.Error("PlayerChiclet.OnEnable could not subscribe to table game events");
				return;
			}
			// Subscribes to all table events; each one reaches OnGameEvent.
			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}
		
		private void OnDisable()
		{
			Singleton<PokerRouter>.instance.ReconnectStarting -= OnReconnect;
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}

		private void OnDestroy()
		{
			// Unhooks loaders, quick chat and feature requests, and ends win animations so nothing
			// calls back into a destroyed chiclet.
			Singleton<Log>.instance.Channel(Channel, "PlayerChiclet.OnDestroy: called. seatNumber={0}", seatNumber);
			
			foreach (PrefabLoaderDependency fadeAnimationLoader in fadeAnimationLoaders)
			{
				if (fadeAnimationLoader != null)
				{
					fadeAnimationLoader.PrefabCreated -= OnPlayerChicletFadeAnimationLoaded;
				}	
			}

			// Animations are stopped before the processor is disposed and released.
			winAnimationProcessor.StopWinAnimations();
			winAnimationProcessor.Dispose();
			winAnimationProcessor = null;

			if (quickChatController != null)
			{
				quickChatController.Displayed -= OnQuickChatDisplayed;
				quickChatController.Dismissed -= OnQuickChatDismissed;	
			}

			handClarityFeatureRequest.Cancel();
			leaguesV2FeatureRequest.Cancel();

			// Clean up outstanding requests.
			BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
		}
		
		private void OnReconnect(bool usingBanner)
		{
			// The countdown stops on reconnect; a later PokerRefreshTable event restarts it
			// through StateChange with the current elapsed time.
			countdownTimer.StopCountdown();
		}

		#region SeatNumberListener

		/// <summary>
		/// -1 means no seat assigned; StateChange and the quick chat subscription do nothing while
		/// it holds.
		/// </summary>
		private int seatNumber = -1;

		/// <summary>
		/// Stores the manager and passes it to the children without refreshing; the next
		/// StateChange uses it for gift placement and quick chat.
		/// </summary>
		public override void SetSeatManager(SeatManager manager)
		{
			seatManager = manager;
			foreach (SeatNumberListener listener in childListeners)
			{
				listener.OnNewSeatManager(manager);
			}
		}

		/// <summary>
		/// Hides any banner from the previous seat, passes the seat to the children, then refreshes
		/// at once from the table model.
		/// </summary>
		public override void SetSeatNumber(int seatNumber)
		{
			Singleton<Log>.instance.Channel(Channel, "PlayerChiclet.SetSeatNumber setting seatNumber={0}", seatNumber);

			this.seatNumber = seatNumber;

			if (winnerBannerLabel != null && winnerBannerBackground != null)
			{
				winnerBannerLabel.SetActive(false);
				winnerBannerBackground.SetActive(false);
			}
			
			foreach (SeatNumberListener listener in childListeners)
			{
				listener.OnNewSeatNumber(seatNumber);
			}

			StateChange(string.Empty);
		}

		// Fade chips label when opening quick chat.
		private void OnQuickChatDisplayed()
		{
			// Only the newest fade handle is kept; opening quick chat again replaces it.
			StartCoroutine(chipsLabelFadeCoroutine = FadeLabel(chipsLabel.targetLabel, chipsLabelFadeTime));	
		}

		private void OnQuickChatDismissed()
		{
			if (chipsLabelFadeCoroutine != null)
			{
				StopCoroutine(chipsLabelFadeCoroutine);	
			}

			// Dismissal restores full alpha whether or not the fade had finished.
			chipsLabel.targetLabel.alpha = 1f;
		}

		/// <summary>
		/// Multiplies the alpha each frame by the fraction of time left, so the fade compounds:
		/// with 1 second and frames at 0.9 and 0.8 remaining, alpha goes 1 to 0.9 to 0.72.
		/// </summary>
		private IEnumerator FadeLabel(UILabel label, float seconds)
		{
			float endTime = Time.time + seconds;

			while (Time.time < endTime)
			{
				label.alpha *= (endTime - Time.time) / seconds;

				yield return null;
			}
		}


		// Fade animations here load after chiclet has been created
		private void OnPlayerChicletFadeAnimationLoaded(GameObject instance)
		{
			if (instance == null)
			{
				Singleton<Log>.instance.Error("No object was received on OnPlayerChicletFadeAnimationLoaded for {0}", gameObject.name);
				return;
			}

			PlayerChicletFadeAnimation fadeAnimation = instance.GetComponent<PlayerChicletFadeAnimation>();
			if (fadeAnimation != null)
			{
				fadeAnimations.Add(fadeAnimation);
			}


			// Set up any nested PrefabLoaderDependencies, which can then call this function in turn.
			PrefabLoaderDependency[] loaders = instance.GetComponentsInChildren<PrefabLoaderDependency>();
			if(loaders != null)
			{
				// The nested loaders are appended so OnDestroy also unsubscribes from them.
				fadeAnimationLoaders.AddRange(loaders);	
				for (int i = 0, count = loaders.Length; i < count; i++)
				{
					if (loaders[i] == null)
					{
						Singleton<Log>.instance.Error("Loader dependency #{0} is null on PlayerChiclet for {1}", i, gameObject.name);
					}
					else
					{
						loaders[i].PrefabCreated += OnPlayerChicletFadeAnimationLoaded;
					}
				}
			}
		}

		/// <summary>
		/// Places and shows the gift beside the chiclet; it returns without change when there is no
		/// seat manager, no gift, or no cached table feature.
		/// </summary>
		private void SetPlayerChicletGiftLocation()
		{
			if (null == seatManager)
			{
				return;
			}
			
			if (null == gift)
			{
				return;
			}

			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null)
			{
				return;
			}

			float xOffset = chicletGiftXOffset;

			LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
			if (leaguesV2Feature == null)
			{
				// The side of the table is judged from the seat number relative to the seat
				// manager, not the absolute seat.
				int relativeSeatNumber = seatManager.ConvertToRelativeSeatNumber(seatNumber);
				if (tableFeature.IsSeatOnLeftSideOfTable(relativeSeatNumber))
				{
					xOffset = xOffset * -1;
				}
			}

			gift.transform.localPosition = new Vector3(xOffset, 0f, 0f); 

			// gift needs to be visible here in case it was previously hidden
			gift.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Shows a localized waiting banner; it does nothing when there is no banner UILabel.
		/// </summary>
		private void OnWaitingHand(string waitBannerTextLocKey)
		{
			if (winnerBannerUILabel == null)
			{
				return;
			}
			
			winnerBannerUILabel.text = waitBannerTextLocKey.ZLocalize();
			if (winnerBannerLabel != null && winnerBannerBackground != null)
			{
				winnerBannerLabel.SetActive(true);
				winnerBannerBackground.SetActive(true);
			}
		}

		/// <summary>
		/// Enlarges the chiclet and starts the win animation before setting the banner; when there
		/// is no banner UILabel, the animation still plays.
		/// </summary>
		private void OnWinningHand(WinAnimationProcessor.WinAnimationType winAnimationType, string winnerBannerTextLocKey)
		{
			FadeChiclet(false, largeChicletScale);
			
			winAnimationProcessor.PlayWinAnimation(winAnimationType);
			
			if (winnerBannerUILabel == null)
			{
				return;
			}

			HandClarityFeature handClarityFeature = CasinoApp.instance.features.GetCached<HandClarityFeature>();			
			// When hand clarity's new secondary banners are on, the winner's own banner key is
			// shown; otherwise a big-winner text is used for the two big-chip types and the plain
			// winner text for all other types.
			if (handClarityFeature != null && handClarityFeature.showNewSecondaryBanners())
			{
				winnerBannerUILabel.text = winnerBannerTextLocKey.ZLocalize();
			}
			else if (winAnimationType == WinAnimationProcessor.WinAnimationType.BigChipAndHighHand ||
					 winAnimationType == WinAnimationProcessor.WinAnimationType.BigChipWin)
			{
				winnerBannerUILabel.text = "actionstate.bigWinner".ZLocalize();
			}
			else
			{
				winnerBannerUILabel.text = "actionstate.winner".ZLocalize();
			}

			// Make sure this always happens last!
			if (winnerBannerLabel != null && winnerBannerBackground != null)
			{
				winnerBannerLabel.SetActive(true);
				winnerBannerBackground.SetActive(true);
			}    
		}

		#endregion // SeatNumberListener
		#region IEventListener

		/// <summary>
		/// The event data is ignored; every event causes a full refresh from the table model.
		/// </summary>
		public void OnGameEvent(string eventName, CheckableDictionary data)
		{
			StateChange(eventName);
		}

		/// <summary>
		/// Reads the table model for this seat and brings the display up to date; the order matters
		/// because later steps rely on flags set by earlier ones.
		/// </summary>
		private void StateChange(string eventName)
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null)
			{
				return;
			}
			PokerTableModel table = tableFeature.table;
			if (table == null || seatNumber == -1)
			{
				return;
			}

			bool inHand = table.IsInHand(seatNumber);
			
			// If hand is not in progress, handle winners
			if (!table.isHandInProgress && inHand)
			{
				// Winner handling runs only for seats dealt into the hand, after the hand has
				// ended.
				HandleWinnersShown(table);
			}
			
			// When no seats are dealt at all, per-hand banner and action state is reset.
			if (table.seatsDealtInThisHand.Count == 0)
			{
				ClearHand();
			}

			// New hand started
			if (table.isHandInProgress && !wasHandInProgress)
			{
				// wasHandInProgress starts true, so a first event that arrives during a hand does
				// not count as a new hand.
				StartNewHand();
			}
			
			SetPlayerChicletGiftLocation();
			
			// If the game receives the PokerRefresh event, we want to snap the chips to 
			// their new position (this happens on every reconnect). This prevents the chips 
			// from traveling from 0.
			bool immediateSetChipValue = eventName == "PokerRefreshTable";
			UpdateChipsLabel(table, immediateSetChipValue);
			
			if (table.isHandInProgress)
			{
				// During a hand the chiclet is faded by whether the seat is still in it, and the
				// win state is cleared so the same seat winning the next hand is detected as a
				// change.
				UpdateChicletFade(inHand);
				
				// Resetting this allows us to detect a state where the same player
				// is a winner in successive hands.
				currentWinAnimationType = WinAnimationProcessor.WinAnimationType.None;
				currentWinnerBannerLocKey = null;
			}
			
			// The action moving away or a new street marks a turn boundary; startOfTurn lets the
			// next StartTurn play the turn animation and sound.
			if (table.seatWithAction != seatNumber || table.activeCommunityCardCount != activeCommunityCardCount)
			{
				userActedThisTurn = false;
				startOfTurn = true;
			}
			activeCommunityCardCount = table.activeCommunityCardCount;

			bool isAllIn = false;

			PokerPlayer playerData = table.GetPlayerBySeat(seatNumber);
			// The all-in effect is turned off here; with an empty stack during a live hand it is
			// left as it is until this seat has the action.
			if (!inHand || !table.isHandInProgress || playerData.tableStack > 0)
			{
				wasAllIn = false;
				AllIn(false);
			}

			if (table.isHandInProgress && inHand && table.seatWithAction == seatNumber)
			{
				if (playerData.tableStack <= 0)
				{
					// The sound and effect start only when all-in begins; wasAllIn stops them
					// repeating on later events.
					if (!wasAllIn)
					{
						AllIn(true);
					}
					isAllIn = true;
					wasAllIn = true;
				}

				// The turn starts once per turn, and again on every refresh event so a reconnect
				// restarts the countdown.
				if ((!turnHasStarted && !userActedThisTurn) || "PokerRefreshTable" == eventName)
				{                   
					Singleton<Log>.instance.Channel(Channel, "Starting timer for event={0}, userActedThisTurn={1}, betActionCount={2}", eventName, userActedThisTurn, betActionCount);

					// The baseline is taken just before StartTurn so the check below does not
					// count actions made before this turn.
					betActionCount = playerData.numBetActionsTakenThisRound;
					StartTurn(table, isAllIn);
				}

				// The count grew since the previous event, so the player acted: play its sound and
				// mark the turn as acted.
				if (betActionCount != playerData.numBetActionsTakenThisRound)
				{   
					Singleton<Log>.instance.Channel(Channel, "PlayerChiclet.StateChange event={0} setting userActedThisTurn to true, betActionCount={1}, playerDataBetActionCount={2}", eventName, betActionCount, playerData.numBetActionsTakenThisRound);

					PlayBetActionAudio(playerData);
					userActedThisTurn = true;
				}
			}

			// The timer stops when the seat lacks the action, is out of the hand, the hand ended,
			// the player is all-in, or an action was seen or already made on the client.
			if (table.seatWithAction != seatNumber ||
				!inHand ||
				!table.isHandInProgress ||
				isAllIn ||
				userActedThisTurn ||
			    table.hasUserPerformedActionOnClient)
			{
				Singleton<Log>.instance.Channel(Channel, "Stopping timer for event={0}, seatWithAction={1}, isInHand={2}, handInProgress={3}, isAllIn={4}, isUserSeat={5}, userActedThisTurn={6}, betActionCount={7}, seatNumber={8}", eventName, (table.seatWithAction == seatNumber), inHand, table.isHandInProgress, isAllIn, (seatNumber == table.userSeat), userActedThisTurn, betActionCount, seatNumber);

				turnHasStarted = false;
				countdownTimer.StopCountdown();

				StopTimerCoroutines();
			}
			 
			// Remembered for the new-hand check on the next event.
			wasHandInProgress = table.isHandInProgress;
			
			if (playerData != null)
			{
				// The baseline is refreshed every event, so only actions taken between two events
				// are detected.
				betActionCount = playerData.numBetActionsTakenThisRound;
			}

			// Renewed every event so the subscription follows seat changes.
			SubscribeToQuickChatController();
		}

		/// <summary>
		/// Only the seat at relative position 0 fades its chips label with quick chat; it
		/// unsubscribes first so handlers are never added twice.
		/// </summary>
		private void SubscribeToQuickChatController()
		{
			if (seatManager == null || seatNumber == -1 || quickChatController == null)
			{
				return;
			}

			// Unsubscribe first in case this called more than once.
			quickChatController.Displayed -= OnQuickChatDisplayed;
			quickChatController.Dismissed -= OnQuickChatDismissed;

			int relativeSeat = seatManager.ConvertToRelativeSeatNumber(seatNumber);
			if (relativeSeat == 0)
			{
				quickChatController.Displayed += OnQuickChatDisplayed;
				quickChatController.Dismissed += OnQuickChatDismissed;		
			}
		}
		
		/// <summary>
		/// Works out this seat's win type and banner key from the default winner if there is one,
		/// otherwise from the winner list, then updates animations and fade.
		/// </summary>
		private void HandleWinnersShown(PokerTableModel table)
		{
			WinAnimationProcessor.WinAnimationType winType = WinAnimationProcessor.WinAnimationType.None;		
				
			string winBannerTextLocKey = "actionstate.winner";

			if (table.defaultWinner != null)
			{
				if (table.defaultWinner.seatNumber == seatNumber)
				{
					winType = WinAnimationProcessor.GetWinTypeForDefaultWin(table.defaultWinner);
				}
			}
			else if (table.winnerList != null)
			{
				foreach (PokerWinner winner in table.winnerList)
				{
					if (winner.seatNumber == seatNumber)
					{
						winType = WinAnimationProcessor.GetWinTypeForShowdown(winner);
						winBannerTextLocKey = winner.winnerBannerTextLocKey;
						break;
					}

					HandClarityFeature handClarityFeature = CasinoApp.instance.features.GetCached<HandClarityFeature>();
				
					// For winners listed before this seat's entry: if this is the user's seat, the
					// winner has a wait banner, and new banners are on, the seat gets NormalWin
					// and the waiting banner is shown.
					if (table.userSeat == seatNumber && winner.waitBannerTextLocKey != null && handClarityFeature != null && handClarityFeature.showNewSecondaryBanners())
					{
						winType = WinAnimationProcessor.WinAnimationType.NormalWin;
						OnWaitingHand(winner.waitBannerTextLocKey);
					}
				}
			}

			// Banners and animations restart only when the type or key differs from what is
			// already shown.
			if (currentWinAnimationType != winType || currentWinnerBannerLocKey != winBannerTextLocKey)
			{
				if (winnerBannerLabel != null && winnerBannerBackground != null)
				{
					winnerBannerLabel.SetActive(false);
					winnerBannerBackground.SetActive(false);
				}

				winAnimationProcessor.StopWinAnimations();

				currentWinAnimationType = winType;
				currentWinnerBannerLocKey = winBannerTextLocKey;

				if (winType != WinAnimationProcessor.WinAnimationType.None)
				{
					OnWinningHand(winType, winBannerTextLocKey);
				}	
			}

			// A seat with no win is faded out at normal scale.
			if (winType == WinAnimationProcessor.WinAnimationType.None)
			{
				FadeChiclet(true, normalChicletScale);
			}
		}
		
		/// <summary>
		/// Snaps or animates the chips label to the seat's stack; with no player data it shows 0.
		/// </summary>
		private void UpdateChipsLabel(PokerTableModel table, bool immediate)
		{
			long tableStack = 0;
			
			PokerPlayer playerData = table.GetPlayerBySeat(seatNumber);
			if (playerData != null)
			{
				// Check to see if the user did not have enough chips for the ante.
				if ((playerData.tableStack == 0 && !table.IsInHand(seatNumber)) ||
					(isMainPlayer && !table.userWasDealtCards))
				{
					chipsLabel.SetEmpty();
					return;
				}
				else
				{
					tableStack = playerData.tableStack;
				}
			}
			
			if (immediate)
			{
				chipsLabel.SetValue(tableStack);
			}
			else
			{
				chipsLabel.AnimateToValue(tableStack);
			}
		}
		
		
		/// <summary>
		/// Stops both user timer coroutines and clears their fields, so their delayed checks see
		/// null.
		/// </summary>
		private void StopTimerCoroutines()
		{
			if (alertCoroutine != null)
			{
				StopCoroutine(alertCoroutine);
				alertCoroutine = null;
			}
			if (timeoutCoroutine != null)
			{
				StopCoroutine(timeoutCoroutine);
				timeoutCoroutine = null;
			}
		}

		/// <summary>
		/// The sound plays only when turning on; the effect is toggled either way if it has loaded.
		/// </summary>
		private void AllIn(bool turnOn)
		{
			if (turnOn)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(allInSound);
			}

			if (allInVFX != null)
			{
				allInVFX.SetActive(turnOn);
			}
		}
		
		/// <summary>
		/// Plays the turn cue once per turn, then starts the countdown; all-in players get no
		/// countdown. Example: timeout 20 and elapsed 5 give an 18 second countdown, an alert after
		/// 8.5 seconds and a timeout after 13.
		/// </summary>
		private void StartTurn(PokerTableModel table, bool isAllIn)
		{
			turnHasStarted = true;
			
			if (startOfTurn)
			{
				animationComponent.Play("OnPlayerTurn");
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(playerTurnSound);
				startOfTurn = false;
			}

			if (!isAllIn)
			{
				float alertIneerval = table.turnTimeout - turnTimeExtra;
				countdownTimer.StartNewCountdown(alertIneerval, table.turnTimeElapsed);

				if (seatNumber == table.userSeat)
				{				
					VibrateIfEnabled();
					
					StopTimerCoroutines();
					// The alert fires at 75 percent of the countdown length, measured from the
					// turn start and minus time already elapsed.
					StartCoroutine(alertCoroutine = WaitAndAlert(alertIneerval * 0.75f - table.turnTimeElapsed));
					StartCoroutine(timeoutCoroutine = WaitAndSendTimeout(alertIneerval - table.turnTimeElapsed));
				}
			}
		}

		/// <summary>
		/// Actions other than check, raise and fold play no sound here.
		/// </summary>
		private void PlayBetActionAudio(PokerPlayer playerData)
		{
			switch (playerData.lastBetActionTakenThisRound)
			{
				case PokerPlayer.BetAction.Check:
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(checkSound);
					break;
				case PokerPlayer.BetAction.Raise:
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(raiseSound);
					break;
				case PokerPlayer.BetAction.Fold:
					DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(foldSound);
					break;
			}
		}
		
		/// <summary>
		/// Hides the banner and resets per-hand action tracking; it runs when no seats are dealt
		/// and at the start of each hand.
		/// </summary>
		private void ClearHand()
		{
			if (winnerBannerLabel != null && winnerBannerBackground != null)
			{
				winnerBannerLabel.SetActive(false);
				winnerBannerBackground.SetActive(false);
			}

			betActionCount = 0;
			wasAllIn = false;
			startOfTurn = false;
		}

		/// <summary>
		/// Clears the previous hand's effects and sets startOfTurn so the first turn of the hand
		/// plays its cue.
		/// </summary>
		private void StartNewHand()
		{
			ClearHand();

			if (allInVFX != null)
			{
				allInVFX.SetActive(false);
			}

			winAnimationProcessor.StopWinAnimations();

			startOfTurn = true;
		}
		
		/// <summary>
		/// Folded seats fade out while keeping their scale; the fold animation plays only while the
		/// x scale is above 0.99, e.g. at scale 1 but not at 0.9.
		/// </summary>
		private void UpdateChicletFade(bool isInHand)
		{
			if (isInHand)
			{
				FadeChiclet(false, normalChicletScale);
			}
			else
			{
				FadeChiclet(true, 0f);
				if (transform.localScale.x > 0.99f)
				{
					animationComponent.Play("PlayerSkittleFold");
				}
			}
		}
		
		/// <summary>
		/// A scale of 0 means leave the current scale; any other value is applied uniformly before
		/// the fade animations play.
		/// </summary>
		private void FadeChiclet(bool fadeOut, float scale)
		{
			if (fadeOut)
			{
				FadeWidgets(foldedChicletFade);
				if (scale != 0f)
				{
					gameObject.transform.localScale = new Vector3(scale, scale, scale);
				}	
				foreach (PlayerChicletFadeAnimation fadeAnimation in fadeAnimations)
				{
					if (fadeAnimation != null)
					{
						fadeAnimation.PlayChicletFadeOutAnimation();
					}
				}
			}
			else
			{
				FadeWidgets(normalChicletFade);
				if (scale != 0f)
				{
					gameObject.transform.localScale = new Vector3(scale, scale, scale);
				}	
				foreach (PlayerChicletFadeAnimation fadeAnimation in fadeAnimations)
				{
					if (fadeAnimation != null)
					{
						fadeAnimation.PlayChicletFadeInAnimation();
					}
				}
			}
		}
		
		/// <summary>
		/// Applies the same alpha to the outer and inner widget groups and records it in
		/// currentChicletFade.
		/// </summary>
		private void FadeWidgets(float fadeAmount)
		{
			fadeableWidgetGroup.FadeWidgets(fadeAmount);
			currentChicletFade = fadeAmount;
			innerPlayerChiclet.fadeableWidgetGroup.FadeWidgets(currentChicletFade);
		}
		#endregion // IEventListener
		#region Timer coroutines
		
		/// <summary>
		/// After the delay, it vibrates and plays the alert unless the field was cleared first.
		/// </summary>
		private IEnumerator WaitAndAlert(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			if (alertCoroutine != null)
			{
				VibrateIfEnabled();
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(timerAlertSound);
				alertCoroutine = null;
			}
		}
		
		/// <summary>
		/// Always stops the countdown when the delay ends, and fires PokerOnUserTimerEnded only if
		/// this run was not cleared by StopTimerCoroutines.
		/// </summary>
		private IEnumerator WaitAndSendTimeout(float seconds)
		{
			yield return new WaitForSeconds(seconds);

			countdownTimer.StopCountdown();

			if (timeoutCoroutine != null)
			{
				PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
				if(tableFeature == null)
				{
					timeoutCoroutine = null;
					yield break;
				}
				if (tableFeature.tableStateMachine != null)
				{
					tableFeature.tableStateMachine.FireEvent("PokerOnUserTimerEnded", null);
				}
				timeoutCoroutine = null;
			}
		}
		#endregion // Coroutines
		#region Utilities
		
		/// <summary>
		/// Vibrates unless the stored preference is off; when the preferences feature is not
		/// cached, it warns and vibrates anyway.
		/// </summary>
		private void VibrateIfEnabled()
		{
			// Default to on
			bool vibrateSetting = true;

			PlayerPreferencesFeature playerPreferencesFeature = CasinoApp.instance.features.GetCached<PlayerPreferencesFeature>("PlayerPreferencesFeature");
			if(playerPreferencesFeature != null)
			{
				vibrateSetting = playerPreferencesFeature.GetVibrateSetting();
			}
			else
			{
				Singleton<Log>.instance.Warning("PlayerPreferencesFeature is not available. Defaulting vibrate to be on.");
			}

			if(vibrateSetting)
			{
				Handheld.Vibrate();
			}
		}
		
		#endregion // Utilities
	}
}
