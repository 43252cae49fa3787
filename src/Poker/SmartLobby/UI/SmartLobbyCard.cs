/*
 * Drives one pooled lobby card that shows localized button, header and subheader text and turns
 * play and edit presses into screen requests or popups, with subclasses filling in the virtual
 * hooks. Setup runs on retrieval from the pool and subscribes to the active poker session's game
 * events and login event, and to session changes. Cleanup runs on return to the pool or on destroy
 * and removes those subscriptions. The static isStartingPlay flag is shared by every card: a play
 * action sets it, and a FindTableFailure or ReturnedToLobby game event clears it. While it is set,
 * play and edit presses on every card are ignored. isConnected is cleared when a new session
 * becomes active and set again on login, and it gates play.
 */
#define CASINO_LOG

using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Smartfox;
using System;
using UnityEngine;

namespace Wellezo.Poker.SmartLobby.UI
{
	public class SmartLobbyCard : Wellezo.Casino.Unity.Behavior
	{
		/// <summary>
		/// True if the game mode this card is for is enabled
		/// </summary>
		[Tooltip("True if the game mode this card is for is enabled")]
		public bool isGameModeEnabled = false;
		
		[SerializeField]
		protected UILabel buttonLabel = null;
		
		[SerializeField]
		protected UILabel headerLabel = null;
		
		[SerializeField]
		protected UILabel subHeaderLabel = null;
		
		[SerializeField]
		protected string DefaultHeaderLocKey = string.Empty;
		
		[SerializeField]
		protected string DefaultSubHeaderLocKey = string.Empty;
		
		[SerializeField]
		protected string DefaultButtonNameLocKey = string.Empty;
		
		public event VisibilityChangedHandler VisibilityChanged;
		public delegate void VisibilityChangedHandler(SmartLobbyCard card, bool isVisible);
		
		/// <summary>
		/// Log channel used by PlayPressHelper. The disabled-mode and missing-name messages log to
		/// SmartLobbyFeature.Channel instead.
		/// </summary>
		public const string Channel = "SmartLobbyCard";
		
		public string cardName { get; protected set; }
		
		[HideInInspector]
		public bool isConnected = true;
		
		private const string GameSpeedNormalKey = "tablelist.normal";
		private const string GameSpeedFastKey = "tablelist.fast";
		private const string GameSpeedFastJumpKey = "tableSelect.fastLabel.jump";
		
		/// <summary>
		/// Static, so one accepted click locks every card instance until HandleGameEvents sees a
		/// table failure or a return to the lobby.
		/// </summary>
		public static bool isStartingPlay { get; set; }
		
		protected string gameSpeedNormal { get; private set; }
		protected string gameSpeedFast { get; private set; }
		protected string gameSpeedFastJump { get; private set; }
		
		protected int protocolVersion { get; private set; }
		/// <summary>
		/// Changed only through NotifyVisibilityChanged and read through IsVisible.
		/// </summary>
		protected bool isVisible = true;
		
		private const int PhaseOne = 1;
		private const int PhaseTwo = 2;
		
		protected ILocalStorage storage = null;
		
		#region MetaData Card Section // This section should apply to cards which use the meta data field (e.g. KindAndStakes) to display data.
		
		protected CheckableDictionary metaData { get; set; }
		
		#endregion
		
		protected virtual void Awake()
		{
			// Localized once here, so these strings hold the language that was active when the
			// card awoke.
			gameSpeedNormal = GameSpeedNormalKey.ZLocalize();
			gameSpeedFast = GameSpeedFastKey.ZLocalize();
			gameSpeedFastJump = GameSpeedFastJumpKey.ZLocalize();
			
			storage = LocalStorage.instance;
		}
		
		protected virtual void OnDestroy()
		{
			Cleanup();
		}
		
		/// <summary>
		/// Pairs with OnReturnedToPool, so each reuse of a pooled card adds and removes the same
		/// set of handlers.
		/// </summary>
		public void OnRetrievedFromPool()
		{
			Setup();
		}
		
		public void OnReturnedToPool(GameObject instance)
		{
			Cleanup();
		}
		
		protected virtual void Setup()
		{
			// Only the session active at this moment is subscribed. A null or non-poker session
			// gets no game-event or login handlers, but the session-change subscription below is
			// still added.
			PokerSession pokerSession = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			
			if (pokerSession != null)
			{
				pokerSession.stateMachine.globalEventHandler += HandleGameEvents;
				pokerSession.loggedIn += SmartfoxLoggedIn;
			}
			
			SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;
		}
		
		protected virtual void Cleanup()
		{
			// Unsubscribes from whichever session is active now, which matches the one holding the
			// handlers because OnNewSmartfoxSession moves them on every change.
			SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
			
			PokerSession pokerSession = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			
			if (pokerSession != null)
			{
				pokerSession.stateMachine.globalEventHandler -= HandleGameEvents;
				pokerSession.loggedIn -= SmartfoxLoggedIn;
			}
		}
		
		/// <summary>
		/// Stores the version and metadata for subclasses and fills whichever labels are assigned.
		/// A null or empty override falls back to the localized default key: buttonName "" shows
		/// DefaultButtonNameLocKey localized, while "Join" shows "Join" as given. The base version
		/// always returns true.
		/// </summary>
		public virtual bool Initialize(int protocolVersion, CheckableDictionary metaData, string buttonName = "", string headerText = "", string subHeaderText = "")
		{
			this.protocolVersion = protocolVersion;
			this.metaData = metaData;
			
			if (buttonLabel != null)
			{
				buttonLabel.text = (string.IsNullOrEmpty(buttonName) == true) ? DefaultButtonNameLocKey.ZLocalize() : buttonName;
			}
			
			if (headerLabel != null)
			{
				headerLabel.text = (string.IsNullOrEmpty(headerText) == true) ? DefaultHeaderLocKey.ZLocalize() : headerText;
			}
			
			if (subHeaderLabel != null)
			{
				subHeaderLabel.text = (string.IsNullOrEmpty(subHeaderText) == true) ? DefaultSubHeaderLocKey.ZLocalize() : subHeaderText;
			}
			
			return true;
		}
		
		protected virtual void OnSimulatedLobbyCardPlayAction(string destination, System.Object data)
		{
			// Data of any other type is ignored and nothing is reported.
			ZTrackReport trackReport = data as ZTrackReport;
			
			if (trackReport != null)
			{
				TrackSimulatedLobbyCardPlayAction(trackReport);
			}
		}

		#region Button handling
		
		public void OnPlayPressed()
		{
			// Track
			TrackLobbyCardClick();

			PlayPressHelper();
		}
		
		/// <summary>
		/// Checks run in this order: a missing cardName only logs, then an in-progress start
		/// rejects the press, then a disabled mode runs the disabled action even when disconnected.
		/// Only an enabled and connected card plays. An enabled card that is disconnected does
		/// nothing and logs nothing.
		/// </summary>
		protected void PlayPressHelper()
		{
			Singleton<Log>.instance.Channel(Channel, "PlayPressHelper");
			
			if (cardName != null)
			{
				if (isStartingPlay == true)
				{
					Singleton<Log>.instance.Channel(Channel, "Colliding Lobby card clicks. SmartLobbyCArd.isStartingPlay is true. cardName={0}", cardName);
					return;
				}
				
				if (isGameModeEnabled == false)
				{
					ExecuteGameModeDisabledAction();
				}
				else if (isConnected)
				{
					// Block multiple lobby card clicks
					isStartingPlay = true;
					ExecutePlayAction();
				}
			}
			else
			{
				Singleton<Log>.instance.Channel(SmartLobbyFeature.Channel, "cardName is not defined.");
			}
		}
		
		/// <summary>
		/// Ignored while a play start is in progress, or when GetEditPopupName gives no name, which
		/// is the base behaviour. When HandleEditPressed returns true the popup opens at once. When
		/// it returns false, RetrieveDataAndOpenPopup takes over.
		/// </summary>
		public void OnEditPressed()
		{
			if (isStartingPlay == true)
			{
				return;
			}

			string editPopupName = GetEditPopupName();

			if (string.IsNullOrEmpty(editPopupName) == true)
			{
				return;
			}
			
			bool handledInternally = HandleEditPressed();
			
			if (handledInternally == true)
			{
				CreateSettingsPopup(editPopupName);
			}
			else
			{
				RetrieveDataAndOpenPopup();
			}
		}
		
		protected void CreateSettingsPopup(string popupName)
		{
			// Once the popup exists, the callback makes it block the screen, routes its dismissal
			// to HandleEditPopupClosed and then hands it to the subclass hook.
			PopupFactory.instance.CreatePopup(popupName, delegate(GameObject popup) {
				Popup editPopup = popup.GetComponent<Popup>();
				editPopup.dismissType = Popup.PopupDismissType.BlockScreen;
				editPopup.dismissed += delegate(Popup popupObject, PopupDismissedEventArgs args)
				{
					HandleEditPopupClosed();
				};
				
				HandleEditPopupCreated(popup);
			}, false);
		}

		protected virtual void HandleEditPopupCreated(GameObject popup)
		{
		}
		
		protected virtual void ExecuteGameModeDisabledAction()
		{
			if (cardName != null)
			{
				Singleton<Log>.instance.Channel(SmartLobbyFeature.Channel, "cardName={0} is currently being disabled.", cardName);
			}
		}
		
		protected virtual void ExecutePlayAction()
		{
			// The screen name is the card name with "Screen" appended, so "Tournaments" requests
			// "TournamentsScreen".
			Wellezo.Casino.Unity.BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync(cardName + "Screen", false);
		}
		
		protected virtual bool HandleEditPressed()
		{
			return true;
		}
		
		protected virtual void RetrieveDataAndOpenPopup()
		{
		}
		
		protected virtual string GetEditPopupName()
		{
			return string.Empty;
		}
		
		protected virtual void HandleEditPopupClosed()
		{
		}

		#endregion //Button Handling

		protected void HandleGameEvents(State requestingState, string eventKey, object eventData)
		{
			// Only these two keys unlock play; every other event is ignored.
			if (eventKey == "FindTableFailure" || eventKey == "ReturnedToLobby")
			{
				isStartingPlay = false;
			}
		}
		
		protected virtual void OnNewSmartfoxSession(SmartfoxSession oldSfxSession, SmartfoxSession newSfxSession)
		{
			// Stays false until the new session's loggedIn event runs SmartfoxLoggedIn, so play is
			// blocked during the reconnect.
			isConnected = false;
			
			PokerSession oldPokerSession = oldSfxSession as PokerSession;
			
			// Handlers move from the old session to the new one. A session that is not a poker
			// session, or that has a null state machine, is skipped on that side.
			if (oldPokerSession != null && oldPokerSession.stateMachine != null)
			{
				oldPokerSession.stateMachine.globalEventHandler -= HandleGameEvents;
				oldPokerSession.loggedIn -= SmartfoxLoggedIn;
			}
			
			PokerSession newPokerSession = newSfxSession as PokerSession;
			
			if (newPokerSession != null && newPokerSession.stateMachine != null)
			{
				newPokerSession.stateMachine.globalEventHandler += HandleGameEvents;
				newPokerSession.loggedIn += SmartfoxLoggedIn;
			}
		}
				
		/// <summary>
		/// Stores the flag before raising the event, so handlers that call IsVisible see the new
		/// value. With no subscribers the value is still stored.
		/// </summary>
		protected void NotifyVisibilityChanged(bool isVisible)
		{
			this.isVisible = isVisible;
			
			if (VisibilityChanged != null)
			{
				VisibilityChanged(this, this.isVisible);
			}
		}
		
		protected virtual void TrackLobbyCardClick()
		{
		}

		protected virtual void TrackSimulatedLobbyCardPlayAction(ZTrackReport report)
		{
			// A null report is skipped.
			if (report != null)
			{
				report.Report();
			}
		}
		
		private void SmartfoxLoggedIn()
		{
			isConnected = true;
		}
		
		public bool IsVisible()
		{
			return isVisible;
		}
	}
}
