/*
 * Displays the local user's two hole cards at a poker table and keeps them in step with table game
 * events. Awake caches the prefab loaders and animations of both hole markers and shadows. Start
 * subscribes to both loaders, and once both have reported, OnCardsLoaded picks up the one
 * CardSprite under each marker and calls DetermineState. While enabled, the component listens to
 * every table state machine event and reruns DetermineState on each, which shows and flips, dims
 * or hides the cards from the user's player data and the table model. leftCard and rightCard stay
 * null until loading completes, and ActivateHoleCards, HideHoleCards, DimHoleCards and
 * ResetCardsToFaceDown skip their work while either is null.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Unity.Table;
using UnityEngine;

namespace Wellezo.Poker.UI
{
	public class UserCardMarker : Wellezo.Casino.Unity.Behavior, IEventListener, IPoolable
	{
		public const string Channel = "UserCardMarker";
		public const string CardShadowFadeAnimation = "HideUserShadow";
		public const string CardShadowShowAnimation = "ShowUserShadow";
		public const string LeftHoleShowAnimation = "ShowLeftHole";
		public const string RightHoleShowAnimation = "ShowRightHole";
		/// <summary>
		/// Number of AllPrefabsCreated notifications, one per hole marker loader, that must arrive
		/// before the hole card sprites are looked up.
		/// </summary>
		private const int NumberOfCardsToLoad = 2;
		[Wellezo.Casino.RequireField]
		[SerializeField]
		private GameObject leftHoleMarker;
		[SerializeField]
		[Wellezo.Casino.RequireField]
		private GameObject rightHoleMarker;
		private Animation leftHoleMarkerAnimation;
		private Animation rightHoleMarkerAnimation;
		[Wellezo.Casino.RequireField]
		[SerializeField]
		private GameObject middleCardShadow;
		[Wellezo.Casino.RequireField]
		[SerializeField]
		private GameObject bottomCardShadow;
		[SerializeField]
		[Wellezo.Casino.RequireField]
		private UIPanel uiPanel;
		private CardSprite leftCard;
		private CardSprite rightCard;
		/// <summary>
		/// Incremented by OnCardLoaded, and reaching NumberOfCardsToLoad triggers OnCardsLoaded.
		/// Nothing resets it, so an instance retrieved from the pool later reuses the loaded
		/// sprites through OnRetrievedFromPool.
		/// </summary>
		private int cardsLoaded;
		private Wellezo.Casino.Unity.PrefabLoaderDependency leftPrefabLoaderDep;
		private Wellezo.Casino.Unity.PrefabLoaderDependency rightPrefabLoaderDep;
		private Animation middleCardShadowAnimation;
		private Animation bottomCardShadowAnimation;
		
		/// <summary>
		/// Caches these components once. Start, OnDestroy, Update and the show methods then use the
		/// fields without null checks, so each hole marker needs a PrefabLoaderDependency and an
		/// Animation, and each shadow needs an Animation.
		/// </summary>
		private void Awake()
		{
			this.leftPrefabLoaderDep = this.leftHoleMarker.GetComponent<Wellezo.Casino.Unity.PrefabLoaderDependency>();
			Wellezo.Casino.Unity.Behavior.AssertTrue(null != this.leftPrefabLoaderDep, "this.leftPrefabLoaderDep was null", new object[]
			{
				"cards",
				"prefab"
			});
			this.rightPrefabLoaderDep = this.rightHoleMarker.GetComponent<Wellezo.Casino.Unity.PrefabLoaderDependency>();
			Wellezo.Casino.Unity.Behavior.AssertTrue(null != this.rightPrefabLoaderDep, "this.rightPrefabLoaderDep was null", new object[]
			{
				"cards",
				"prefab"
			});
			this.middleCardShadowAnimation = this.middleCardShadow.GetComponent<Animation>();
			Wellezo.Casino.Unity.Behavior.AssertTrue(this.middleCardShadowAnimation != null, "this.middleCardShadow.animation was null", new object[0]);
			this.bottomCardShadowAnimation = this.bottomCardShadow.GetComponent<Animation>();
			Wellezo.Casino.Unity.Behavior.AssertTrue(this.bottomCardShadowAnimation != null, "this.bottomCardShadow.animation was null", new object[0]);
			this.leftHoleMarkerAnimation = this.leftHoleMarker.GetComponent<Animation>();
			Wellezo.Casino.Unity.Behavior.AssertTrue(this.leftHoleMarkerAnimation != null, "missing left user card marker animation", new object[0]);
			this.rightHoleMarkerAnimation = this.rightHoleMarker.GetComponent<Animation>();
			Wellezo.Casino.Unity.Behavior.AssertTrue(this.rightHoleMarkerAnimation != null, "missing right user card marker animation", new object[0]);
		}
		
		/// <summary>
		/// The loader handlers stay attached until OnDestroy, so load notifications are counted
		/// even while this object is inactive. OnCardsLoaded then returns early, and
		/// OnRetrievedFromPool picks the sprites up later.
		/// </summary>
		private void Start()
		{
			this.leftHoleMarker.SetActive(true);
			this.rightHoleMarker.SetActive(true);
			this.leftPrefabLoaderDep.AllPrefabsCreated += new Wellezo.Casino.Unity.PrefabLoaderDependency.AllPrefabsCreatedHandler(this.OnCardLoaded);
			this.rightPrefabLoaderDep.AllPrefabsCreated += new Wellezo.Casino.Unity.PrefabLoaderDependency.AllPrefabsCreatedHandler(this.OnCardLoaded);
		}
		
		/// <summary>
		/// Without the PokerTableFeature or its state machine, no event reaches OnGameEvent for as
		/// long as this component stays enabled. DetermineState then runs only from OnCardsLoaded.
		/// </summary>
		private void OnEnable()
		{
			Singleton<Log>.instance.Channel("UserCardMarker", "OnEnable called, subscribing to game events");
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached == null || cached.tableStateMachine == null)
			{
				Singleton<Log>.instance.Error("UserCardMarker could not subscribe to game events, cannot manage user hole cards");
				return;
			}
			cached.tableStateMachine.SubscribeToAllEvents(this);
		}
		
		/// <summary>
		/// Unsubscribes so a disabled marker no longer runs DetermineState on events. The card
		/// objects themselves are not changed here.
		/// </summary>
		private void OnDisable()
		{
			Singleton<Log>.instance.Channel("UserCardMarker", "OnDisable called, resetting cards facedown and unsubscribing from game events");
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (cached != null && cached.tableStateMachine != null)
			{
				cached.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}
		
		private void OnDestroy()
		{
			// The AssetManager may no longer be valid during teardown, so its request handlers for
			// this object are removed only when IsInstanceValid holds.
			if (Wellezo.Casino.Unity.BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				Wellezo.Casino.Unity.BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(base.gameObject);
			}
			this.leftPrefabLoaderDep.AllPrefabsCreated -= new Wellezo.Casino.Unity.PrefabLoaderDependency.AllPrefabsCreatedHandler(this.OnCardLoaded);
			this.rightPrefabLoaderDep.AllPrefabsCreated -= new Wellezo.Casino.Unity.PrefabLoaderDependency.AllPrefabsCreatedHandler(this.OnCardLoaded);
		}
		
		private void FadeMiddleShadow()
		{
			this.middleCardShadowAnimation.Play("HideUserShadow");
		}
		
		private void ResetCardsToFaceDown()
		{
			Singleton<Log>.instance.Channel("UserCardMarker", "ResetCardsToFaceDown called");
			if (this.leftCard == null || this.rightCard == null)
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "ResetCardsToFaceDown encountered invalid cards, skipping");
				return;
			}
			this.leftCard.ResetCardToFaceDown();
			this.rightCard.ResetCardToFaceDown();
			this.leftCard.ResetCardEffects();
			this.rightCard.ResetCardEffects();
			this.bottomCardShadow.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// If both loaders already reported, the sprites are picked up again at once. Otherwise the
		/// remaining AllPrefabsCreated notification will trigger OnCardsLoaded. If both loaders
		/// have finished while the count is still below two, this is only logged as an error.
		/// </summary>
		public void OnRetrievedFromPool()
		{
			if (this.cardsLoaded == NumberOfCardsToLoad)
			{
				this.OnCardsLoaded();
				return;
			}
			if (this.leftPrefabLoaderDep != null && !this.leftPrefabLoaderDep.isStillLoadingPrefabs && this.rightPrefabLoaderDep != null && !this.rightPrefabLoaderDep.isStillLoadingPrefabs)
			{
				Singleton<Log>.instance.Error("Hole cards are not set in UserCardsMarker even though the prefab loader dependency loaded all card prefabs, user won't see hole cards.");
			}
		}
		
		public void OnReturnedToPool(GameObject instance)
		{
		}
		
		/// <summary>
		/// The event name and data are ignored: every event rederives the whole card state from the
		/// table model.
		/// </summary>
		public void OnGameEvent(string eventName, CheckableDictionary data)
		{
			this.DetermineState();
		}
		
		/// <summary>
		/// Called only from DetermineState, with the user's two hole cards from PlayerData.
		/// </summary>
		private void ActivateHoleCards(SmartfoxCard first, SmartfoxCard second)
		{
			if (this.leftCard == null || this.rightCard == null)
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "ActivateHoleCards encountered null cards, skipping");
				return;
			}
			// A new or changed card is assigned, registered with CardMappingManager and
			// deactivated. The deactivation is what makes the activation block below run for the
			// new card, replaying the show animations.
			if (this.leftCard.cardDefinition == null || !this.leftCard.cardDefinition.Equals(first))
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "ActivateHoleCards, leftCardDefinition={0}, equaltoFirst={1} deactivating left card", new object[]
				{
					this.leftCard.cardDefinition,
					(null == this.leftCard.cardDefinition) ? "null" : this.leftCard.cardDefinition.Equals(first).ToString()
				});
				this.leftCard.SetCard(first);
				CardMappingManager.RegisterCardSprite(this.leftCard, this.leftCard.cardDefinition);
				this.leftCard.gameObject.SetActive(false);
			}
			if (this.rightCard.cardDefinition == null || !this.rightCard.cardDefinition.Equals(second))
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "ActivateHoleCards, rightCardDefinition={0}, equaltoFirst={1} deactivating right card", new object[]
				{
					this.rightCard.cardDefinition,
					(null == this.rightCard.cardDefinition) ? "null" : this.rightCard.cardDefinition.Equals(first).ToString()
				});
				this.rightCard.SetCard(second);
				CardMappingManager.RegisterCardSprite(this.rightCard, this.rightCard.cardDefinition);
				this.rightCard.gameObject.SetActive(false);
			}
			// If either card is inactive, for a new card or after HideHoleCards, both are
			// activated, their effects reset, and the flip, marker and shadow animations restarted
			// together.
			if (!this.leftCard.gameObject.activeSelf || !this.rightCard.gameObject.activeSelf)
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "ActivateHoleCards activating cards");
				this.rightCard.gameObject.SetActive(true);
				this.leftCard.gameObject.SetActive(true);
				this.leftCard.ResetCardEffects();
				this.rightCard.ResetCardEffects();
				this.leftCard.PlayCardFlipAnimation(false);
				this.rightCard.PlayCardFlipAnimation(false);
				// Unity's Animation.Play does not rewind a clip that is already playing. Rewind
				// and Stop therefore put the marker animations back at their first frame so Play
				// starts them from the beginning.
				this.leftHoleMarkerAnimation.Rewind("ShowLeftHole");
				this.rightHoleMarkerAnimation.Rewind("ShowRightHole");
				this.leftHoleMarkerAnimation.Stop();
				this.rightHoleMarkerAnimation.Stop();
				this.leftHoleMarkerAnimation.Play("ShowLeftHole");
				this.rightHoleMarkerAnimation.Play("ShowRightHole");
				this.bottomCardShadow.gameObject.SetActive(true);
				this.bottomCardShadowAnimation.Play("ShowUserShadow");
				this.middleCardShadowAnimation.Play("ShowUserShadow");
			}
			// If either visible card is still face down, both are set face up. This happens, for
			// example, after HideHoleCards reset them face down and they were reactivated above.
			if ((this.leftCard.gameObject.activeSelf && this.leftCard.isFaceDown) || (this.rightCard.gameObject.activeSelf && this.rightCard.isFaceDown))
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "ActivateHoleCards setting facedown cards face up");
				this.leftCard.SetCardToFaceUp();
				this.rightCard.SetCardToFaceUp();
			}
		}
		
		/// <summary>
		/// While either shadow animation is playing, the panel is marked dirty every frame so its
		/// geometry is rebuilt with the changing shadows.
		/// </summary>
		public void Update()
		{
			if (this.uiPanel != null && (this.bottomCardShadowAnimation.isPlaying || this.middleCardShadowAnimation.isPlaying))
			{
				this.uiPanel.SetDirty();
			}
		}
		
		/// <summary>
		/// Resetting face down before deactivating means the next ActivateHoleCards shows the cards
		/// again and then turns them face up.
		/// </summary>
		private void HideHoleCards()
		{
			if (this.rightCard == null || this.leftCard == null)
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "HideHoleCards encountered null cards, skipping");
				return;
			}
			Singleton<Log>.instance.Channel("UserCardMarker", "HideHoleCards called");
			this.ResetCardsToFaceDown();
			this.rightCard.gameObject.SetActive(false);
			this.leftCard.gameObject.SetActive(false);
			this.bottomCardShadow.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Glow, running animations and alpha are cleared before dimming, so the dim starts from a
		/// plain card. DetermineState calls this when the user was dealt cards but is no longer in
		/// the hand.
		/// </summary>
		private void DimHoleCards()
		{
			if (this.rightCard == null || this.leftCard == null)
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "DimHoleCards encountered null cards, skipping");
				return;
			}
			Singleton<Log>.instance.Channel("UserCardMarker", "DimHoleCards called");
			this.rightCard.SetCardGlow(false);
			this.rightCard.StopAnimations();
			this.rightCard.ResetAlpha();
			this.rightCard.DimCard();
			this.leftCard.SetCardGlow(false);
			this.leftCard.StopAnimations();
			this.leftCard.ResetAlpha();
			this.leftCard.DimCard();
		}
		
		private void OnCardLoaded()
		{
			this.cardsLoaded++;
			if (this.cardsLoaded == NumberOfCardsToLoad)
			{
				this.OnCardsLoaded();
			}
		}
		
		private void OnCardsLoaded()
		{
			Singleton<Log>.instance.Channel("UserCardMarker", "OnCardsLoaded called");
			// Skipped while the object is inactive in the hierarchy. cardsLoaded stays at two, so
			// OnRetrievedFromPool can repeat this call later.
			if (!base.gameObject.activeInHierarchy)
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "OnCardsLoaded called but UserCardsMarker game object is disabled");
				return;
			}
			// Each marker must hold exactly one CardSprite, inactive ones included. Zero or
			// several sprites leave that side's field as it was, and the null check below stops
			// here if a field is still null.
			CardSprite[] leftCardSprites = this.leftHoleMarker.GetComponentsInChildren<CardSprite>(true);
			if (leftCardSprites != null && 1 == leftCardSprites.Length)
			{
				this.leftCard = leftCardSprites[0];
			}
			else
			{
				Singleton<Log>.instance.Error("UserCardMarker.OnCardsLoaded: LeftHoleMarker has unexpected card sprite in it's child objects, user won't see left hole card.");
			}
			CardSprite[] rightCardSprites = this.rightHoleMarker.GetComponentsInChildren<CardSprite>(true);
			if (rightCardSprites != null && 1 == rightCardSprites.Length)
			{
				this.rightCard = rightCardSprites[0];
			}
			else
			{
				Singleton<Log>.instance.Error("UserCardMarker.OnCardsLoaded: rightHoleMarker has unexpected card sprite in it's child objects, user won't see right hole card.");
			}
			if (this.leftCard == null || this.rightCard == null)
			{
				Singleton<Log>.instance.Error("Card Sprites were not found on the hole markers, user won't see hole cards.");
				return;
			}
			this.leftCard.ResetCardEffects();
			this.rightCard.ResetCardEffects();
			this.leftCard.gameObject.SetActive(false);
			// The right card's starting depth is derived from the left card's range. For example,
			// left startingDepth 10 with numDepths 3 gives 13, and the right card starts at 12.
			int startingDepth = this.leftCard.startingDepth + this.leftCard.numDepths;
			this.rightCard.gameObject.SetActive(false);
			this.rightCard.SetStartingDepth(startingDepth - 1);
			this.DetermineState();
		}
		
		private void DetermineState()
		{
			PokerTableFeature cached = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			Wellezo.Casino.Unity.Behavior.AssertTrue(!(cached == null), "Failed to get loaded feature PokerTableFeature", new object[]
			{
				"cards",
				"PokerTable",
				"table",
				"feature"
			});
			PlayerData userPlayerData = cached.GetUserPlayerData();
			PokerTableModel table = cached.table;
			// If the table or the user's player data is missing, nothing is changed.
			if (table == null || userPlayerData == null)
			{
				return;
			}
			// Seated with hole cards shows the user's two cards. They are also dimmed when the
			// user was dealt cards but is no longer in the hand. Any other state hides them.
			if (table.UserSeatedWithHoleCards())
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "DetermineState user seated with hole cards, activating cards");
				this.ActivateHoleCards(userPlayerData.firstHoleCard, userPlayerData.secondHoleCard);
				if (table.userWasDealtCards && !table.isUserInHand)
				{
					this.DimHoleCards();
				}
			}
			else
			{
				Singleton<Log>.instance.Channel("UserCardMarker", "DetermineState user not seated with hole cards, hiding hole cards");
				this.HideHoleCards();
			}
			// After a hand ends with the user still in it, the middle shadow fades if the user's
			// seat is in the winner list. The loop stops at the first match.
			if (!table.isHandInProgress && table.isUserInHand && table.winnerList != null)
			{
				foreach (PokerWinner winner in table.winnerList)
				{
					if (winner.seatNumber == table.userSeat)
					{
						this.FadeMiddleShadow();
						break;
					}
				}
			}
		}
	}
}
