/*
 * Shows a seated opponent's two hole cards on a player chiclet once the table reveals them. Awake
 * hides both anchor sets and requests the hand clarity feature. Either callback picks one anchor
 * set and subscribes OnCardLoaded to its left and right prefab loaders. When both loaders have
 * reported, OnCardsLoaded caches the two CardSprites, then runs OnStateChange. While the component
 * is enabled, every table state machine event also runs OnStateChange. It flips the cards back
 * when no seat holds hole cards, otherwise sets them through SetHoleCardState, and resets them
 * when the seat's occupant changes.
 */
using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.Table;
using Wellezo.Poker.Player;
using UnityEngine;
using Wellezo.Poker.UI;
using Wellezo.Poker.UI.Screens;
using Log = Wellezo.Casino.Log;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	public class PlayerChicletHoleCards : SeatNumberListener, Wellezo.Casino.StateMachine.IEventListener
	{
		// Logging
		public const string Channel = "PlayerChicletHoleCards";

		// Constants
		private const string LeftHoleCardAnchorName = "LeftHoleCardAnchor";
		private const string RightHoleCardAnchorName = "RightHoleCardAnchor";
		/// <summary>
		/// The number of PrefabCreated callbacks OnCardsLoaded waits for, and also the exact length
		/// a seat's hole card array must have.
		/// </summary>
		private const int NumberOfCardsToLoad = 2;

		/// <summary>
		/// Awake deactivates both anchor sets, and SetupCardAnchors then activates exactly one of
		/// them, chosen by showNewOpponentReveal.
		/// </summary>
		[SerializeField]
		[RequireField]
		private GameObject cardAnchors;
		[RequireField]
		[SerializeField]
		private GameObject cardAnchorsOpponentReveal;

		/// <summary>
		/// Anchors and loaders are assigned by SetupCardAnchors; the two sprites stay null until
		/// OnCardsLoaded finds them, and most methods below return early while either sprite is
		/// null.
		/// </summary>
		private GameObject leftCardAnchor;
		private GameObject rightCardAnchor;
		private PrefabLoaderDependency leftCardPrefabLoader;
		private PrefabLoaderDependency rightCardPrefabLoader;
		private CardSprite leftCardSprite;
		private CardSprite rightCardSprite;

		/// <summary>
		/// Stays false when the feature request fails, so the default anchor set is used.
		/// </summary>
		private bool showNewOpponentReveal = false;
		private int seatNumber = -1;
		/// <summary>
		/// Incremented once per PrefabCreated callback from either loader; setup runs only when it
		/// reaches exactly NumberOfCardsToLoad.
		/// </summary>
		private int cardsLoaded = 0;
		/// <summary>
		/// Identifier of the player last seen at this seat; OnStateChange compares it with the
		/// current player to detect a new occupant.
		/// </summary>
		private string zid;
		private ICancelable handClarityFeatureRequest = EmptyCancelable.Instance;

		private void Awake()
		{
			// Both sets stay hidden until a feature callback picks one, so neither shows while the
			// request is pending.
			cardAnchorsOpponentReveal.SetActive(false);
			cardAnchors.SetActive(false);

			// Find HandClarityFeature
			this.handClarityFeatureRequest = CasinoApp.instance.features.Request<HandClarityFeature>(OnHandClarityFeatureLoaded, OnHandClarityFeatureFailed, false);
		}

		void OnDestroy()
		{
			Singleton<Log>.instance.Channel(Channel, "PlayerChicletHoleCards.OnDestroy: called. seatNumber={0}", this.seatNumber);

			if (this.leftCardPrefabLoader != null)
			{
				this.leftCardPrefabLoader.PrefabCreated -= OnCardLoaded;
			}

			if (this.rightCardPrefabLoader != null)
			{
				this.rightCardPrefabLoader.PrefabCreated -= OnCardLoaded;
			}

			// Cancelling keeps a late feature callback from running SetupCardAnchors on a
			// destroyed component.
			this.handClarityFeatureRequest.Cancel();
		}

		private void OnEnable()
		{
			// Events are received only while enabled, so a re-enabled chiclet catches up on the
			// next table event.
			PokerTableFeature tableFeature = (PokerTableFeature)PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null || tableFeature.tableStateMachine == null)
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards.OnEnable could not subscribe to table game events");
				return;
			}

			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}

		private void OnDisable()
		{
			PokerTableFeature tableFeature = (PokerTableFeature)PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}

		public void OnHandClarityFeatureLoaded(HandClarityFeature handClarityFeature)
		{
			this.showNewOpponentReveal = handClarityFeature.showNewOpponentReveal();
			SetupCardAnchors();
		}

		public void OnHandClarityFeatureFailed()
		{
			SetupCardAnchors();
		}

		public override void SetSeatNumber(int seatNumber)
		{
			Singleton<Log>.instance.Channel(PlayerChicletHoleCards.Channel, "PlayerChicletHoleCards.SetSeatNumber seatNumber={0}", seatNumber);
			this.seatNumber = seatNumber;
			this.zid = GetZidFromTableSeat();
			ResetHoleCards();
		}

		private void SetupCardAnchors()
		{
			if ((this.cardAnchorsOpponentReveal == null) || (this.cardAnchors == null))
			{
				return;
			}
			this.cardAnchorsOpponentReveal.SetActive(showNewOpponentReveal);
			this.cardAnchors.SetActive(!showNewOpponentReveal);

			GameObject cardAnchors = showNewOpponentReveal ? cardAnchorsOpponentReveal : this.cardAnchors;

			// Each failed lookup returns before the later steps, so cardsLoaded cannot reach 2,
			// the sprites stay null and the cards are never shown.
			leftCardAnchor = GetChildGameObject(cardAnchors, PlayerChicletHoleCards.LeftHoleCardAnchorName);
			if (leftCardAnchor == null)
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards: SetupCardAnchors cannot find leftCardAnchor.");
				return;
			}

			leftCardPrefabLoader = leftCardAnchor.GetComponentInChildren<PrefabLoaderDependency>();
			if (leftCardPrefabLoader == null)
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards: SetupCardAnchors cannot find leftCardPrefabLoader.");
				return;

			}
			leftCardPrefabLoader.PrefabCreated += OnCardLoaded;

			rightCardAnchor = GetChildGameObject(cardAnchors, PlayerChicletHoleCards.RightHoleCardAnchorName);
			if (rightCardAnchor == null)
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards: SetupCardAnchors cannot find rightCardAnchor.");
				return;
			}

			rightCardPrefabLoader = rightCardAnchor.GetComponentInChildren<PrefabLoaderDependency>();
			if (rightCardPrefabLoader == null)
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards: SetupCardAnchors cannot find rightCardPrefabLoader.");
				return;
			}
			rightCardPrefabLoader.PrefabCreated += OnCardLoaded;
		}

		/// <summary>
		/// Returns the first transform found whose object name equals withName exactly, searching
		/// fromGameObject and its children; null when nothing matches.
		/// </summary>
		private GameObject GetChildGameObject(GameObject fromGameObject, string withName)
		{
			Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>();
			foreach (Transform t in ts) if (t.gameObject.name == withName) return t.gameObject;
			return null;
		}

		/// <summary>
		/// Only acts once both sprites exist; before loading finishes there is nothing to reset.
		/// </summary>
		private void ResetHoleCards()
		{
			if (leftCardSprite != null && rightCardSprite != null)
			{
				leftCardSprite.ResetCardEffects();
				rightCardSprite.ResetCardEffects();
				leftCardSprite.ResetCardToFaceDown();
				rightCardSprite.ResetCardToFaceDown();
				SetHoleCardVisibility(false);
			}
		}

		/// <summary>
		/// Returns null when the table feature is missing or the seat is empty, which OnStateChange
		/// treats as no occupant.
		/// </summary>
		private string GetZidFromTableSeat()
		{
			PokerTableFeature tableFeature = (PokerTableFeature)CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null)
			{
				Singleton<Log>.instance.Error("InnerPlayerChiclet.GetZidFromTableSeat: Table feature is null");
				return null;
			}

			PlayerData playerData = tableFeature.GetPlayerDataAtSeat(seatNumber);
			if (playerData == null)
			{
				Singleton<Log>.instance.Channel("InnerPlayerChiclet", "InnerPlayerChiclet.GetZidFromTableSeat: Player is null at seat={0}", seatNumber);
				return null;
			}

			return playerData.zid;
		}

		private void OnCardLoaded(GameObject prefabLoaded)
		{
			this.cardsLoaded++;
			CheckIfCardsAreLoaded();
		}

		public void CheckIfCardsAreLoaded()
		{
			if (this.cardsLoaded == PlayerChicletHoleCards.NumberOfCardsToLoad)
			{
				OnCardsLoaded();
			}
		}

		private void OnCardsLoaded()
		{
			Singleton<Log>.instance.Channel(Channel, "OnCardsLoaded called for seat number={0}", seatNumber);

			// The sprite setup runs once; later calls skip straight to OnStateChange.
			if (leftCardSprite == null && rightCardSprite == null)
			{
				Singleton<Log>.instance.Channel(Channel, "Performing card setup, seat number={0}", seatNumber);

				if (this.rightCardPrefabLoader != null)
				{
					this.rightCardPrefabLoader.PrefabCreated -= OnCardLoaded;
				}

				if (this.leftCardPrefabLoader != null)
				{
					this.leftCardPrefabLoader.PrefabCreated -= OnCardLoaded;
				}

				// Passing true includes inactive sprites, since the sprites may not be active when
				// they are looked up.
				var rightCardSprites = this.rightCardAnchor.GetComponentsInChildren<CardSprite>(true);
				rightCardSprite = rightCardSprites.Length > 0 ? rightCardSprites[0] : null;
				var leftCardSprites = this.leftCardAnchor.GetComponentsInChildren<CardSprite>(true);
				leftCardSprite = leftCardSprites.Length > 0 ? leftCardSprites[0] : null;

				if (rightCardSprite == null)
				{
					Singleton<Log>.instance.Error("PlayerChicletHoleCards.OnCardsLoaded No Card Sprite found under the right card anchor");
					return;
				}
				if (leftCardSprite == null)
				{
					Singleton<Log>.instance.Error("PlayerChicletHoleCards.OnCardsLoaded No Card Sprite found under the left card anchor");
					return;
				}

				//Set up the card depths
				rightCardSprite.gameObject.SetActive(false);
				// The left card's depth range starts just after the right card's range, so the two
				// never share a depth; e.g. right startingDepth 10 with numDepths 4 gives 14, and
				// the left card starts at 15.
				var rightCardTotalDepth = rightCardSprite.startingDepth + rightCardSprite.numDepths;

				leftCardSprite.gameObject.SetActive(false);
				leftCardSprite.SetStartingDepth(rightCardTotalDepth + 1);
			}
			// We need to load the card images
			OnStateChange();
		}

		private void SetHoleCardState()
		{
			PokerTableFeature tableFeature = (PokerTableFeature)CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			PokerTableModel tableModel = tableFeature.table;
			// Unrevealed cards are hidden without touching the sprites' card data.
			if (!tableModel.HoleCardsAreRevealed(seatNumber))
			{
				SetHoleCardVisibility(false);
				return;
			}

			// Prefabs have not finished loading
			if (leftCardSprite == null || rightCardSprite == null)
			{
				// The error is logged only when both loaders exist and have finished; otherwise
				// this returns quietly and OnCardsLoaded later calls OnStateChange again.
				bool leftCardNotLoading = leftCardPrefabLoader != null && !leftCardPrefabLoader.isStillLoadingPrefabs;
				bool rightCardNotLoading = rightCardPrefabLoader != null && !rightCardPrefabLoader.isStillLoadingPrefabs;

				if (leftCardNotLoading && rightCardNotLoading)
				{
					// Both have finished loading, however at least one did not return properly
					Singleton<Log>.instance.Error("PlayerChicletHoleCards.ShowHoleCards can't show hole cards for seat={0} because cards sprites are null despite being loaded, user's seat={1}", this.seatNumber, tableModel.userSeat);
				}
				return;
			}

			// Hole cards are known, and the sprites have loaded. Set the sprite's state
			SmartfoxCard[] holeCards;
			// A seat missing from holeCardsBySeat while its cards count as revealed is treated as
			// an error and the cards are hidden.
			if (!tableModel.holeCardsBySeat.TryGetValue(this.seatNumber, out holeCards))
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards.ShowHoleCards can't show hole cards for seat={0} because we couldn't get sfx hole cards from the table, user's seat={1}", this.seatNumber, tableModel.userSeat);
				SetHoleCardVisibility(false);
				return;
			}

			if (holeCards == null || holeCards.Length != NumberOfCardsToLoad)
			{
				Singleton<Log>.instance.Error("PlayerChicletHoleCards.ShowHoleCards can't show hole cards for seat={0} because sfx hole cards invalid or incorrect length", this.seatNumber);
				SetHoleCardVisibility(false);
				return;
			}

			// Return if the cards are already showing
			if (leftCardSprite.gameObject.activeSelf)
			{
				return;
			}

			// Everything's in place, play the deal + flip animations
			leftCardSprite.SetCard(holeCards[0]);
			rightCardSprite.SetCard(holeCards[1]);

			// Registered after SetCard so the mapping uses the card definitions just assigned.
			CardMappingManager.RegisterCardSprite(leftCardSprite, leftCardSprite.cardDefinition);
			CardMappingManager.RegisterCardSprite(rightCardSprite, rightCardSprite.cardDefinition);
			SetHoleCardVisibility(true);
			leftCardSprite.PlayCardFlipAnimation(showNewOpponentReveal);
			rightCardSprite.PlayCardFlipAnimation(showNewOpponentReveal);
		}

		private void SetHoleCardVisibility(bool showHoleCards)
		{
			if (leftCardSprite == null || rightCardSprite == null)
			{
				return;
			}
			leftCardSprite.gameObject.SetActive(showHoleCards);
			rightCardSprite.gameObject.SetActive(showHoleCards);
		}

		private void HideHoleCards()
		{
			if (leftCardSprite == null || rightCardSprite == null)
			{
				return;
			}

			// Skips when the cards are already hidden or mid reverse flip, so repeated events do
			// not restart the animation.
			if (!leftCardSprite.gameObject.activeSelf || leftCardSprite.IsPlayingCardFlipReverse())
			{
				return;
			}

			leftCardSprite.PlayCardFlipReverseAnimation();
			rightCardSprite.PlayCardFlipReverseAnimation();

			// The sprites are deactivated only after the reverse flip duration, while their
			// effects are reset right after the animation starts.
			StartCoroutine(WaitAndHideCards(leftCardSprite.CardFlipReverseDuration()));

			leftCardSprite.ResetCardEffects();
			rightCardSprite.ResetCardEffects();
		}

		private System.Collections.IEnumerator WaitAndHideCards(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			SetHoleCardVisibility(false);
		}

		public void OnGameEvent(string command, CheckableDictionary data)
		{
			OnStateChange();
		}

		private void OnStateChange()
		{
			// A seat number of -1 means no seat is assigned, so there is nothing to look up.
			if (seatNumber == -1)
			{
				// SetSeatNumber hasn't been called yet, the state machine should properly update later on
				return;
			}

			PokerTableFeature tableFeature = (PokerTableFeature)CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature == null || tableFeature.table == null)
			{
				return;
			}
	
			PokerTableModel tableModel = tableFeature.table;
	
			// No seat holding hole cards means the hand is over, so shown cards flip back.
			// Otherwise SetHoleCardState updates the shown state.
			if (tableModel.holeCardsBySeat == null || 0 >= tableModel.holeCardsBySeat.Count)
			{
				// HideHoleCards does nothing if the cards are already hidden, so this is harmless
				// on every event between hands.
				HideHoleCards();
			}
			else
			{
				SetHoleCardState();
			}
			
			// Runs after the card update so a departing or newly arrived player's cards are forced
			// face down and hidden by ResetHoleCards.
			PlayerData playerData = tableFeature.GetPlayerDataAtSeat(seatNumber);
			// Handle hiding if player left or arrived at table
			if (playerData == null)
			{
				this.zid = null;
				ResetHoleCards();
			}
			else if (this.zid != playerData.zid)
			{
				// Storing the new identifier first means the reset happens once per occupant
				// change, not on every event.
				this.zid = playerData.zid;
				ResetHoleCards();
			}
		}
	}
}
