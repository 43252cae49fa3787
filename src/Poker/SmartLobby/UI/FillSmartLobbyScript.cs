/*
 * Keeps a scrollable grid of lobby cards in step with the SmartLobby feature's card list. On each
 * feature update, cards no longer listed are recycled, and missing ones are requested from the
 * prefab pool through CardPrefabLoadRequest, whose callback hands every result to OnCardLoaded.
 * When the pending list empties, an FSM event is broadcast, DoTransition orders and lays out the
 * grid, and allSmartLobbyCardsLoaded is raised. After that, each card's VisibilityChanged event
 * moves it into or out of the grid, re-sorts the cards, and may spring the panel toward newly
 * shown cards that sit off screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.UI.Screens;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.SmartLobby.UI
{
	/// <summary>
	/// One outstanding prefab load. OnCardLoaded removes this exact instance from the pending list,
	/// so each load needs its own object.
	/// </summary>
	public sealed class CardPrefabLoadRequest
	{
		private readonly FillSmartLobbyScript fillSmartLobby;

		public readonly string cardName;

		public readonly string prefabName;

		public CardPrefabLoadRequest(
			FillSmartLobbyScript fillSmartLobby,
			SmartLobbyFeature smartLobby,
			string cardName,
			string prefabName)
		{
			this.fillSmartLobby = fillSmartLobby;

			this.cardName = cardName;

			this.prefabName = prefabName;
		}

		/// <summary>
		/// The prefab pool calls this with the instance or with null. Renaming the object to
		/// cardName matters because later lookups and diffs match cards by GameObject name, not
		/// prefab name. A null result is still reported, so the pending count can reach zero.
		/// </summary>
		public void Callback(GameObject cardObject)
		{
			if (cardObject == null)
			{
				Singleton<Log>.instance.Channel("SmartLobby", "Could not find cardName={0}", cardName);
			}
			else
			{
				cardObject.name = cardName;
			}

			fillSmartLobby.OnCardLoaded(this, cardObject);
		}
	}

	public class FillSmartLobbyScript : Behavior
	{
		/// <summary>
		/// Broadcast to PlayMaker FSMs when the last pending card load is reported.
		/// </summary>
		public const string LobbyCardsInitializedFSMEvent = "LobbyCardsInitialized";
		/// <summary>
		/// Sort position for cards the feature has no info for. GetCardToAlignTo also uses it as
		/// the child index of the first grid card.
		/// </summary>
		const int DefaultCardIndex = 0;

		[SerializeField]
		[RequireField]
		UIGrid gridObject;

		[SerializeField]
		public GameObject lobbyCardAnchor;

		[SerializeField]
		Wellezo.Poker.UI.Screens.LobbyGameMetaController metaCardScript;

		/// <summary>
		/// Cards that loaded with a SmartLobbyCard component, in load order. Their names are diffed
		/// against the feature's names to decide what to add or remove. It is null until Start
		/// runs.
		/// </summary>
		public List<SmartLobbyCard> loadedSmartLobbyCards { get; private set; }

		/// <summary>
		/// Set by the TransitionOn message. While it is false, DoTransition waits a single frame
		/// and then proceeds either way.
		/// </summary>
		bool isReadyForTransition = false;
		/// <summary>
		/// Gates ScrollToNewCards. It is set only in DoTransition's branch where the content fits
		/// the panel.
		/// </summary>
		bool initialTransitionComplete = false;
		View view;
		public delegate void AllSmartLobbyCardsLoadedHandler();
		public event AllSmartLobbyCardsLoadedHandler allSmartLobbyCardsLoaded;

		[SerializeField]
		[RequireField]
		UIPanel containingPanel;

		[SerializeField]
		[RequireField]
		UIScrollView scrollView;

		/// <summary>
		/// Loads not yet reported through OnCardLoaded. When this becomes empty, the post-load
		/// transition starts.
		/// </summary>
		List<CardPrefabLoadRequest> pendingCardLoads = new List<CardPrefabLoadRequest>();

		/// <summary>
		/// Cards that recently became visible, newest first. Entries expire after
		/// newCardBatchingDuration, so only cards shown within that window count as new.
		/// </summary>
		LinkedList<ExpiringCardReference> newVisibleCards = new LinkedList<ExpiringCardReference>();

		/// <summary>
		/// Milliseconds DoTransition waits before springing to the first visible card. For example,
		/// 500 becomes WaitForSeconds(0.5).
		/// </summary>
		[SerializeField]
		long introScrollNudgeDelay = 500;

		[SerializeField]
		float autoScrollNudgeStrength = 4;

		/// <summary>
		/// Milliseconds a newly visible card stays in newVisibleCards.
		/// </summary>
		[SerializeField]
		long newCardBatchingDuration = 500;

		/// <summary>
		/// Starts as a no-op cancelable, so OnDestroy can cancel even if Start never subscribed.
		/// </summary>
		ICancelable smartLobbyFeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// loadedSmartLobbyCards is created before subscribing because the subscription callback
		/// reads it.
		/// </summary>
		void Start()
		{
			view = GetComponentInParent<View>();

			loadedSmartLobbyCards = new List<SmartLobbyCard>();

			SetRuntimeAnchors();

			smartLobbyFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<SmartLobbyFeature>(OnSmartLobbyInitComplete);

			Bootstrap.instance.AppResumed += OnAppResumed;

			SmartLobbyCard.isStartingPlay = false;
		}

		/// <summary>
		/// Requests the feature again, passing true as the second argument. This method does
		/// nothing with the result itself.
		/// </summary>
		void OnAppResumed()
		{
			CasinoApp.instance.features.Request<SmartLobbyFeature>("SmartLobby", true);
		}

		/// <summary>
		/// Undoes Start: cancels the feature subscription, invokes keyed by the card list, and this
		/// script's pool requests, then unhooks the resume handler.
		/// </summary>
		void OnDestroy()
		{
			smartLobbyFeatureRequest.Cancel();

			CasinoUtility.CancelInvokeByRequester(loadedSmartLobbyCards);

			BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);

			pendingCardLoads.Clear();

			Bootstrap.instance.AppResumed -= OnAppResumed;
		}

		/// <summary>
		/// Stretches the panel from the camera's left edge to its right edge. If lobbyCardAnchor is
		/// set, the left side instead attaches to that anchor's right edge, shifted left by half
		/// the meta spacing; a spacing of 40 gives an offset of -20. If no camera exists for the
		/// panel's layer, the anchors are left untouched.
		/// </summary>
		public void SetRuntimeAnchors()
		{
			int layer = containingPanel.gameObject.layer;

			// Return the first camera that has the layer set and is enabled
			UICamera camera = UICamera.FindCameraForLayer(layer);

			if (camera == null)
			{
				Singleton<Log>.instance.Warning("Cannot find current camera for layer={0}", layer);

				return;
			}

			containingPanel.leftAnchor.Set(camera.transform);

			containingPanel.leftAnchor.relative = 0;

			if (lobbyCardAnchor != null)
			{
				containingPanel.leftAnchor.Set(lobbyCardAnchor.transform, 1, -metaCardScript.SpaceBetweenCardsAndButtons() / 2);
			}

			containingPanel.rightAnchor.Set(camera.transform);

			containingPanel.rightAnchor.relative = 1;

			containingPanel.ResetAnchors();

			containingPanel.UpdateAnchors();
		}

		/// <summary>
		/// Diffs loaded names against the feature's names. Example: loaded {A,B} and listed {B,C}
		/// recycles A and requests C, and the transition waits for C's load. If only removals
		/// occur, DoTransition starts immediately; if nothing changed, no transition runs.
		/// </summary>
		void OnSmartLobbyInitComplete(SmartLobbyFeature smartLobby)
		{
			if (gridObject == null)
			{
				Singleton<Log>.instance.Warning("Grid object not set in FillSmartLobbyScript");

				return;
			}

			UIGrid grid = gridObject.GetComponent<UIGrid>();

			if (grid == null)
			{
				Singleton<Log>.instance.Warning("Grid not set in FillSmartLobbyScript");

				return;
			}

			// Withdraws this script's outstanding pool requests and forgets them. A withdrawn card
			// is not in the loaded list, so it is requested again below if it is still listed.
			BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);

			pendingCardLoads.Clear();

			// Snapshot taken before RemoveCards, so both diffs compare against the pre-removal
			// list.
			ICollection<string> loadedCards = LoadedCardNames();

			HashSet<string> cardsToRemove = new HashSet<string>(loadedCards);

			cardsToRemove.ExceptWith(smartLobby.GetCardNames());

			if (cardsToRemove.Count > 0)
			{
				RemoveCards(cardsToRemove);
			}

			HashSet<string> cardsToAdd = smartLobby.GetCardNames();

			cardsToAdd.ExceptWith(loadedCards);

			if (cardsToAdd.Count > 0)
			{
				AddCards(cardsToAdd, smartLobby);
			}
			else if (cardsToRemove.Count > 0)
			{
				StartCoroutine(DoTransition(smartLobby));
			}
		}

		IList<string> LoadedCardNames()
		{
			IList<string> cardNames = new List<string>(loadedSmartLobbyCards.Count);

			foreach (SmartLobbyCard card in loadedSmartLobbyCards)
			{
				cardNames.Add(card.name);
			}

			return cardNames;
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries still to be visited. Each card is
		/// unhooked from VisibilityChanged before its object returns to the pool.
		/// </summary>
		void RemoveCards(HashSet<string> namesToRemove)
		{
			for (int cardIndex = loadedSmartLobbyCards.Count - 1; cardIndex >= 0; cardIndex--)
			{
				SmartLobbyCard card = loadedSmartLobbyCards[cardIndex];

				if (namesToRemove.Contains(card.name))
				{
					card.VisibilityChanged -= OnVisibilityChanged;

					BehaviorSingleton<PrefabPoolManager>.instance.Recycle(card.gameObject);

					loadedSmartLobbyCards.RemoveAt(cardIndex);
				}
			}
		}

		/// <summary>
		/// Every load is queued before any request is issued, and the loop walks a copy. If the
		/// pool answers synchronously, each callback removes its entry, and that must neither break
		/// the iteration nor let the pending count reach zero early.
		/// </summary>
		void AddCards(HashSet<string> cardNames, SmartLobbyFeature smartLobby)
		{
			foreach (string cardName in cardNames)
			{
				Singleton<Log>.instance.Channel("SmartLobby", "Fetching cardName={0}", cardName);

				var cardInfo = smartLobby.GetCardInfoByName(cardName);

				var loadRequest = new CardPrefabLoadRequest(this, smartLobby, cardName, cardInfo.prefabName);

				pendingCardLoads.Add(loadRequest);
			}

			var pendingCopy = new List<CardPrefabLoadRequest>(pendingCardLoads);

			foreach (var loadRequest in pendingCopy)
			{
				BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, loadRequest.prefabName, transform, loadRequest.Callback);
			}
		}

		/// <summary>
		/// Springs the panel to the new, off-screen card with the lowest sibling index. It returns
		/// early before initialTransitionComplete, while the user drags, or when the content fits.
		/// </summary>
		void ScrollToNewCards()
		{
			if (!initialTransitionComplete)
			{
				return;
			}

			if (scrollView.isDragging)
			{
				// don't interrupt the user mid-scroll
				return;
			}

			// Handle the case where we cannot scroll
			if (scrollView.bounds.extents.x * 2 <= containingPanel.width)
			{
				// Example: extents.x of 300 means the content is 600 wide, which fits a 640-wide
				// panel, so the content is centered instead of nudged.
				scrollView.contentPivot = UIWidget.Pivot.Center;

				scrollView.ResetPosition();

				return;
			}

			// Prunes expired entries. nextNode is read first because Remove detaches the current
			// node.
			var currentNode = newVisibleCards.First;

			while (currentNode != null)
			{
				var nextNode = currentNode.Next;

				if (currentNode.Value.IsExpired())
				{
					newVisibleCards.Remove(currentNode);
				}

				currentNode = nextNode;
			}

			// A card counts as on screen when its bounds' minimum corner is visible. Among
			// off-screen cards, a lower sibling index replaces the candidate; off-screen indices 5
			// then 2 pick 2.
			SmartLobbyCard firstOffScreenCard = null;

			currentNode = newVisibleCards.First;

			while (currentNode != null)
			{
				var card = currentNode.Value.card;

				var cardBounds = NGUIMath.CalculateAbsoluteWidgetBounds(card.transform);

				bool isOnscreen = containingPanel.IsVisible(cardBounds.min);

				if (isOnscreen)
				{
					// We move on to  the next guy
					currentNode = currentNode.Next;

					continue;
				}
				else if (firstOffScreenCard != null
					&& firstOffScreenCard.transform.GetSiblingIndex() < card.transform.GetSiblingIndex())
				{
					// If we already determined hat the current candidate is left of this card,
					// then this card is irrelevant, so skip past it.
					currentNode = currentNode.Next;

					continue;
				}

				if (!isOnscreen)
				{
					firstOffScreenCard = card;
				}

				currentNode = currentNode.Next;
			}

			if (firstOffScreenCard != null)
			{
				SpringToCard(firstOffScreenCard);
			}
		}

		void SetGameObjectToDefaultSceneLocation(GameObject cardObject)
		{
			cardObject.transform.parent = transform;
		}

		/// <summary>
		/// Reparents the card under the grid. Scale is reset to 1 because assigning
		/// Transform.parent keeps the world scale. The card is then registered with the enclosing
		/// View.
		/// </summary>
		void PushBackGameObjectToGrid(GameObject cardObject)
		{
			cardObject.transform.parent = gridObject.transform;

			cardObject.transform.localScale = Vector3.one;

			view.Attach(cardObject);
		}

		/// <summary>
		/// Moves the card to the scene root, so the grid no longer lays it out, and unregisters it
		/// from the View.
		/// </summary>
		void RemoveGameObjectFromGrid(GameObject cardObject)
		{
			cardObject.transform.parent = null;

			view.Detach(cardObject);
		}

		/// <summary>
		/// The TransitionOn broadcast also reaches this script's own TransitionOn, so later runs
		/// skip the one-frame wait. If the content is wider than the panel, it is pinned to the
		/// right, and after introScrollNudgeDelay the panel springs to the first visible card.
		/// </summary>
		IEnumerator DoTransition(SmartLobbyFeature smartLobby)
		{
			if (!isReadyForTransition)
			{
				yield return null;
			}

			SetCardIndices(smartLobby);

			gameObject.BroadcastMessage("TransitionOn", SendMessageOptions.DontRequireReceiver);

			//weird framing issues when using UIGrid.repositionNow. This forces a non-NOW set positions.
			gridObject.Reposition();

			// Invalidated after Reposition so the width read next reflects the new layout.
			scrollView.InvalidateBounds();

			var populatedViewBounds = scrollView.bounds;

			float populatedGridWidth = populatedViewBounds.size.x; //Easier than relying on grid bounds. NGUI BS.

			if (populatedGridWidth <= containingPanel.width) // Handle the case where we cannot scroll
			{
				scrollView.contentPivot = UIWidget.Pivot.Center;

				scrollView.ResetPosition();

				initialTransitionComplete = true;
				yield break;
			}

			scrollView.contentPivot = UIWidget.Pivot.Right;

			gridObject.Reposition();

			scrollView.ResetPosition();

			yield return new WaitForSeconds(introScrollNudgeDelay / 1000.0f);

			ScrollToFirstActiveCard();
		}

		/// <summary>
		/// Sorts cards by the feature's index and calls SetAsLastSibling in ascending order, so
		/// sibling order follows the indices: C=2, A=0, B=1 ends as A, B, C. On a duplicate index
		/// the later card is logged and left in place. A card with no info takes index 0 and can
		/// collide with the card that has index 0.
		/// </summary>
		void SetCardIndices(SmartLobbyFeature smartLobby)
		{
			var cardOrder = new SortedList<int, SmartLobbyCard>();

			foreach (SmartLobbyCard card in loadedSmartLobbyCards)
			{
				var cardInfo = smartLobby.GetCardInfoByName(card.name);

				int position = cardInfo == null ? DefaultCardIndex : cardInfo.index;

				if (cardOrder.ContainsKey(position))
				{
					Singleton<Log>.instance.Error(
						"class=\"FillSmartLobbyScript\" method=\"SetCardIndices\" msg=\"Duplicate index\" index={0} existingCard={1} newCard={2}",
						position,
						cardOrder[position].name,
						card.name);

					continue;
				}

				cardOrder.Add(position, card);
			}

			foreach (var pair in cardOrder)
			{
				pair.Value.transform.SetAsLastSibling();
			}
		}

		/// <summary>
		/// Moves the card into or out of the grid, then re-sorts, re-lays out, and replays
		/// TransitionOn on that card. Only cards becoming visible are queued as new, but
		/// ScrollToNewCards runs in both cases.
		/// </summary>
		void OnVisibilityChanged(SmartLobbyCard card, bool isVisible)
		{
			if (card == null)
			{
				return;
			}

			if (isVisible)
			{
				PushBackGameObjectToGrid(card.gameObject);
			}
			else
			{
				RemoveGameObjectFromGrid(card.gameObject);
			}

			var smartLobby = CasinoApp.instance.features.GetCached<SmartLobbyFeature>("SmartLobby");

			if (smartLobby != null)
			{
				SetCardIndices(smartLobby);
			}

			gridObject.Reposition();

			scrollView.InvalidateBounds();

			card.BroadcastMessage("TransitionOn", SendMessageOptions.DontRequireReceiver);

			if (isVisible)
			{
				newVisibleCards.AddFirst(new ExpiringCardReference(card, newCardBatchingDuration));
			}

			ScrollToNewCards();
		}

		/// <summary>
		/// Shifts the panel horizontally by the offset needed to bring the card's bounds inside the
		/// clip area. The vertical offset is ignored.
		/// </summary>
		SpringPanel SpringToCard(SmartLobbyCard card)
		{
			var relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(containingPanel.transform, card.transform);

			Vector3 constrainOffset = containingPanel.CalculateConstrainOffset(relativeBounds.min, relativeBounds.max);

			var targetPosition = containingPanel.transform.localPosition;

			targetPosition.x += constrainOffset.x;

			return SpringPanel.Begin(containingPanel.gameObject, targetPosition, autoScrollNudgeStrength);
		}

		/// <summary>
		/// Uses the same offset calculation as SpringToCard. The target is the first card in load
		/// order, not sibling order, whose IsVisible is true. If no card is visible, nothing moves.
		/// </summary>
		public void ScrollToFirstActiveCard()
		{
			if (loadedSmartLobbyCards.Count == 0)
			{
				return;
			}

			SmartLobbyCard activeCard = null;

			for (int card = 0, size = loadedSmartLobbyCards.Count; card < size; ++card)
			{
				if (loadedSmartLobbyCards[card].IsVisible())
				{
					activeCard = loadedSmartLobbyCards[card];
					break;
				}
			}

			if (activeCard == null)
			{
				return;
			}

			var relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(containingPanel.transform, activeCard.transform);

			var constrainOffset = containingPanel.CalculateConstrainOffset(relativeBounds.min, relativeBounds.max);

			var targetPosition = containingPanel.transform.localPosition;

			targetPosition.x += constrainOffset.x;

			SpringPanel.Begin(containingPanel.gameObject, targetPosition, autoScrollNudgeStrength);
		}

		/// <summary>
		/// Returns the first grid child's SmartLobbyCard when the new card's center is already
		/// inside the panel. Otherwise, or when the grid is empty, it returns the new card.
		/// </summary>
		SmartLobbyCard GetCardToAlignTo(SmartLobbyCard newlyAddedCard)
		{
			if (gridObject.transform.childCount < 1)
			{
				return newlyAddedCard;
			}

			var cardBounds = NGUIMath.CalculateAbsoluteWidgetBounds(newlyAddedCard.transform);

			if (containingPanel.IsVisible(cardBounds.center))
			{
				return gridObject.transform.GetChild(DefaultCardIndex).GetComponent<SmartLobbyCard>();
			}

			return newlyAddedCard;
		}

		/// <summary>
		/// The request is removed first, so failed loads and early returns still reduce the pending
		/// count. If the cached feature is missing when the last load arrives, the completion steps
		/// do not run.
		/// </summary>
		public void OnCardLoaded(
			CardPrefabLoadRequest callback,
			GameObject cardGameObject)
		{
			pendingCardLoads.Remove(callback);

			var smartLobby = CasinoApp.instance.features.GetCached<SmartLobbyFeature>("SmartLobby");

			if (smartLobby == null)
			{
				return;
			}

			if (cardGameObject != null)
			{
				SmartLobbyCard card = cardGameObject.GetComponent<SmartLobbyCard>();

				if (card != null)
				{
					// Looked up by the name Callback assigned. Missing info leaves every field
					// passed to Initialize null.
					SmartLobbyCardInfo cardInfo = smartLobby.GetCardInfoByName(cardGameObject.name);

					var metaData = cardInfo == null ? null : cardInfo.metaData;
					var buttonName = cardInfo == null ? null : cardInfo.buttonName;
					var headerText = cardInfo == null ? null : cardInfo.headerText;
					var subHeaderText = cardInfo == null ? null : cardInfo.subHeaderText;

					card.Initialize(smartLobby.protocolVersion, metaData, buttonName, headerText, subHeaderText);

					loadedSmartLobbyCards.Add(card);

					card.VisibilityChanged += OnVisibilityChanged;

					// Cards that are not visible stay outside the grid until VisibilityChanged
					// reports them visible.
					if (card.IsVisible())
					{
						PushBackGameObjectToGrid(cardGameObject);
					}
				}
				else
				{
					// Objects without a SmartLobbyCard are shown but not tracked, so later diffs
					// never remove them.
					PushBackGameObjectToGrid(cardGameObject);

					Singleton<Log>.instance.Warning("class=\"FillSmartLobbyScript\" method=\"Callback\" msg=\"Non-SmartLobbyCard game object found while adding cards to grid.\" gameObject=\"{0}\"", cardGameObject);
				}
			}

			if (pendingCardLoads.Count == 0) // Only re-render once all cards have been fetched
			{
				PlayMakerFSM.BroadcastEvent(LobbyCardsInitializedFSMEvent);

				StartCoroutine(DoTransition(smartLobby));

				if (allSmartLobbyCardsLoaded != null)
				{
					allSmartLobbyCardsLoaded();
				}
			}
		}

		void TransitionOn()
		{
			isReadyForTransition = true;
		}

		/// <summary>
		/// Returns the first loaded card, in load order, whose runtime type is HoldemCard. Returns
		/// null before Start or when there is no such card.
		/// </summary>
		public HoldemCard GetHoldemTableCard()
		{
			if (loadedSmartLobbyCards == null || loadedSmartLobbyCards.Count == 0)
			{
				return null;
			}

			foreach (var card in loadedSmartLobbyCards)
			{
				if (card is HoldemCard)
				{
					return card as HoldemCard;
				}
			}

			return null;
		}
	}
}
