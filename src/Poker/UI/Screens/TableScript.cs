/*
 * Plays out the hole-card deal for a poker table and shows table popups. When the table state
 * machine reports a dealt hand, it fires a timed sequence of per-seat card-dealt events around the
 * table, skips the local user's seat, and then marks the hole cards as dealt on the client. It
 * also handles static TableState events. A buy-in error shows a popup whose button returns to the
 * lobby. Taking a seat shows a full-table banner whose button moves the user to a new room or
 * tournament, and standing up dismisses that banner. The game-event subscription follows enable
 * and disable, while the TableState handlers last from Start to OnDestroy.
 */
namespace Wellezo.Poker.UI.Screens
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Smartfox;
	using Wellezo.Casino.StateMachine;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.ObjectPool;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Smartfox;
	using Wellezo.Poker.Table;
	using Wellezo.Poker.Table.State;
	using System.Collections;
	using System.Collections.Generic;

	public class TableScript : Behavior, IEventListener
	{
		private const int NumberOfCardsToDeal = 2;
		private const string BuyInErrorPopupTitleKey = "buyin.error.title";
		private const string BuyInErrorPopupBodyKey = "buyin.error.body";
		private const string BuyInErrorPopupButtonTextKey = "buyin.error.button";
		private const string UserJoinedFullTablePopupBodyKey = "userJoinedFullTable.error.body";
		private const string UserJoinedFullTablePopupNewTableKey = "userJoinedFullTable.error.button";
		/// <summary>
		/// Seconds between successive card-dealt events. The same value is sent with each event as
		/// HoleCardDealSpeed, so the pacing and the per-card animation share one setting.
		/// </summary>
		public float playerCardDealDelayInSeconds = 0.25f;
		/// <summary>
		/// Set when the full-table banner is created, so that a later stand-up can dismiss it.
		/// </summary>
		private TwoButtonBanner tableFullBannerScript;
		/// <summary>
		/// True while TriggerDealCardEvents runs. DealCards checks it so that a repeated hand-dealt
		/// event does not restart a deal already under way.
		/// </summary>
		bool isDealingCards;
		
		void OnEnable()
		{
			// Restores the subscription OnDisable removed; Start makes the first one.
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.SubscribeToAllEvents(this);
			}
		}
		
		void Start()
		{
			isDealingCards = false;
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.SubscribeToAllEvents(this);
			}
			else
			{
				Singleton<Log>.instance.Error("TableScript encountered invalid table feature instance, could not subscribe to game events");
				// Returning here also skips hooking up the TableState handlers below, so a table
				// without a state machine gets none of the popups.
				return;
			}


			// These events are reached through the TableState type rather than an instance, so
			// they outlive this object. OnDestroy removes the same three handlers so that a
			// destroyed screen is not called.
			TableState.BuyInError += OnBuyInError;
			TableState.SitTaken += OnSitTaken;
			TableState.PlayerStoodUp += OnPlayerStoodUp;
		}

		void OnDestroy()
		{
			TableState.BuyInError -= OnBuyInError;
			TableState.SitTaken -= OnSitTaken;
			TableState.PlayerStoodUp -= OnPlayerStoodUp;
		}

		public void OnGameEvent(string eventName, CheckableDictionary data)
		{
			// Only the hand-dealt event is handled here; every other event the state machine
			// broadcasts falls through the switch.
			switch(eventName)
			{
			case "PokerOnHandDealt":
				DealCards();
				break;
			}
		}

		private void DealCards()
		{
			if (isDealingCards == true)
			{
				return;
			}

			isDealingCards = true;

			// Stops any coroutine still running on this behaviour before the new deal sequence
			// begins.
			StopAllCoroutines();
			StartCoroutine(TriggerDealCardEvents());
		}

		private IEnumerator TriggerDealCardEvents()
		{
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
			if (tableFeature == null || tableFeature.table == null)
			{
				isDealingCards = false;
				yield break;
			}

			// GetDealOrder is lazy, so the seat list is read again after each wait below rather
			// than copied up front.
			var enumerator = GetDealOrder(tableFeature.table.seatsDealtInThisHand, tableFeature.table.smallBlindSeat, NumberOfCardsToDeal);
			foreach (int seatNumber in enumerator)
			{
				if (seatNumber == -1)
				{
					// A seat number of -1 is passed over with no event and no wait.
					continue;
				}

				// The coroutine resumes after each wait, so the table and state machine are
				// checked again before every event. A break here still falls through to the
				// completion step below.
				if (tableFeature == null || tableFeature.table == null || tableFeature.tableStateMachine == null)
				{
					break;
				}

				// The user's own seat gets no event and no delay, so the pacing covers only the
				// other seats. For example, with seats [1, 3, 5], the user in seat 3 and the
				// default 0.25 s, four events fire over one second.
				if (tableFeature.table.userSeat == seatNumber)
				{
					continue;
				}

				Dictionary<string, object> eventData = new Dictionary<string, object>();
				eventData.Add("HoleCardDealSpeed", (double)playerCardDealDelayInSeconds);
				eventData.Add("SeatNumber", seatNumber);
				tableFeature.tableStateMachine.FireEvent("PokerOnCardDealt", new CheckableDictionary(eventData));
				yield return new WaitForSeconds(playerCardDealDelayInSeconds);
			}

			if (tableFeature != null && tableFeature.table != null)
			{
				tableFeature.table.holesDealtOnClient = true;
			}

			// Reached both on normal completion and after the early break, so that a later hand
			// can deal again.
			isDealingCards = false;
		}

		/// <summary>
		/// Gets the deal order for a round
		/// </summary>
		/// <param name="seatsToDeal">List of seat numbers that are getting dealt</param>
		/// <param name="dealStartSeat">Seat to start dealing to, must be in the list of seats getting dealt</param>
		/// <param name="numberOfCardsToDeal">How many cards are we dealing per player</param>
		/// <returns>Enumerator of seat numbers in deal order.</returns>
		private IEnumerable<int> GetDealOrder(List<int> seatsToDeal, int dealStartSeat, int numberOfCardsToDeal)
		{
			if (seatsToDeal.Count == 0)
			{
				Singleton<Log>.instance.Warning("Seats to deal is empty");
				yield break;
			}

			// Each seat appears once per card, going round the table. For example, with seats [1,
			// 3, 5], start seat 3 and two cards, the offset is 1 and the yielded order is 3, 5, 1,
			// 3, 5, 1.
			int totalCardsToDeal = seatsToDeal.Count * numberOfCardsToDeal;
			int dealOffset = 0;

			// If the start seat is not in the list, the offset stays 0 and dealing begins at the
			// first listed seat.
			for (int i = 0; i < seatsToDeal.Count; i++)
			{
				if (seatsToDeal[i] == dealStartSeat)
				{
					dealOffset = i;
					break;
				}
			}

			for (int i = 0; i < totalCardsToDeal; i++)
			{
				// The list belongs to the table and is read between yields, so it can shrink or
				// empty during a deal. The modulo below uses the current count, while
				// totalCardsToDeal keeps the count taken at the start.
				if (seatsToDeal.Count == 0)
				{
					break;
				}

				int actualIndex = (i + dealOffset) % seatsToDeal.Count;
				yield return seatsToDeal[actualIndex];
			}
		}

		/// <summary>
		/// Only the game-event subscription ends here; OnEnable restores it. The TableState
		/// handlers stay until OnDestroy.
		/// </summary>
		private void OnDisable()
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}

		private void OnBuyInError(long availableAmount)
		{
			// The popup's only button sends the player back to the lobby through ReturnToLobby.
			Singleton<PopupFactory>.instance.CreateOneButtonErrorPopup( BuyInErrorPopupTitleKey.ZLocalize(), BuyInErrorPopupBodyKey.ZLocalize(), BuyInErrorPopupButtonTextKey.ZLocalize(), delegate( GameObject popupObj )
			{
				OneButtonPopup popupUI = popupObj.GetComponent<OneButtonPopup>();
				if( popupUI == null )
				{
					Singleton<Log>.instance.Error( "No OneButtonPopup component found in creating buy in error popup." );
					return;
				}
				
				// The handler is attached inside the creation callback because the component
				// exists only once the popup object has been built.
				popupUI.buttonClicked += ReturnToLobby;
			} );
		}

		private void OnPlayerStoodUp( Player.PlayerData player )
		{
			// if player stands up then hide the banner because they are not sitting at a full table anymore.
			if( tableFullBannerScript != null )
			{
				tableFullBannerScript.DismissButtonClicked();
			}
		}

		private void OnSitTaken( int seatNumber )
		{
			// if a table is full and a user joins then show a banner.
			CreateTableFullPopup();
		}

		/// <summary>
		/// Creates a two button banner for when a user has joined a full table. Hooks up button events.
		/// </summary>
		private void CreateTableFullPopup()
		{
			string bannerMessageText = UserJoinedFullTablePopupBodyKey.ZLocalize();
			string bannerAcceptButtonText = UserJoinedFullTablePopupNewTableKey.ZLocalize();

			// No second button text is passed. The callback keeps the banner component so that
			// OnPlayerStoodUp can dismiss it, and it wires the banner's button to
			// TakeUserToNewTable.
			Singleton<PopupFactory>.instance.CreateTwoButtonBanner(bannerMessageText, bannerAcceptButtonText, null, delegate( GameObject banner )
            {
                tableFullBannerScript = banner.GetComponent<TwoButtonBanner>();
                if (tableFullBannerScript == null)
                {
                    Singleton<Log>.instance.Error("TableScript.CreateTableFullPopup - User joined a full table but no TwoButtonBanner component found. MessagingBanner won't be shown.");
                    return;
                }

                tableFullBannerScript.bannerButtonClicked += TakeUserToNewTable;
                tableFullBannerScript.popupName = "UserJoinedFullTable";
            });
		}

		private void TakeUserToNewTable()
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null)
			{
				Singleton<Log>.instance.Error("TableScript.TakeUserToNewTable - PokerTableFeature is null. User joined a full table but he won't be taken to a new table.");
				return;
			}

			PokerTableModel tableModel = tableFeature.table;
			if (tableModel == null)
			{
				Singleton<Log>.instance.Error("TableScript.TakeUserToNewTable - PokerTableModel is null. User joined a full table but he won't be taken to a new table.");
				return;
			}

			if (tableModel.config == null)
			{
				Singleton<Log>.instance.Error("TableScript.TakeUserToNewTable - PokerTableConfig is null. User joined a full table but he won't be taken to a new table.");
				return;
			}

			// Game types accepted by IsNormal rejoin through JoinRoom. Tournaments choose the join
			// call from the active server's type, and any other server type or game type leaves
			// the user where they are.
			if (tableModel.config.gameType.IsNormal())
			{
				PokerTableUtility.JoinRoom();
			}
			else if (tableModel.config.gameType == TableConfiguration.GameType.Tournament)
			{
				PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
				if (pokerSession == null || pokerSession.currentServer == null)
				{
					Singleton<Log>.instance.Error("TableScript.TakeUserToNewTable - PokerSession is null. User joined a full table but he won't be taken to a new table.");
					return;
				}

				if (pokerSession.currentServer.serverType == ServerInformation.ServerType.Shootout)
				{
					PokerTableUtility.JoinShootoutTournament();
				}
				else if (pokerSession.currentServer.serverType == ServerInformation.ServerType.SitNGo)
				{
					PokerTableUtility.JoinSitNGoTournament();
				}
			}
		}

		private void ReturnToLobby()
		{
			// The lobby is joined only through a PokerSession; with any other active session, or
			// none, the button does nothing.
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession != null)
			{
				pokerSession.JoinLobby();
			}
		}
	}
}
