/*
 * Shows the five community cards on the table and highlights the winning cards once a hand is
 * over. Card prefabs under the five anchors are created by PrefabLoaderDependency children, and
 * after five PrefabCreated callbacks the CardSprites are fetched and hidden. While enabled, each
 * table state machine event calls DetermineState, which plays a shuffle sound when a hand starts,
 * syncs each card slot with the table model, and, once a hand has ended with community cards
 * dealt, dims and undims cards from the winner list. HandClarityFeature is requested
 * asynchronously and, once it arrives, turns flip animations and gold borders on or off.
 */
using System.Collections.Generic;

using UnityEngine;
using DarkTonic.MasterAudio;

using Wellezo.Casino.Unity;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;
using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.Unity.Table;

using Log = Wellezo.Casino.Log;
using Card = Wellezo.Casino.Platform.Poker.Card;
using Suit = Wellezo.Casino.Platform.Poker.Suit;
using Rank = Wellezo.Casino.Platform.Poker.Rank;

namespace Wellezo.Poker.UI.Screens
{
    public class TableCardsScript : Behavior, IEventListener
    {
        public GameObject   flop1Anchor;
        public GameObject   flop2Anchor;
        public GameObject   flop3Anchor;
        public GameObject   streetAnchor;
        public GameObject   riverAnchor;

        public string       shuffleSound;
        public string       flopSound;
        public string       cardFlipSound;
        
        /// <summary>
        /// Starts true, so the shuffle sound plays only after a check has seen no hand in progress
        /// and a later check sees one, never on the very first check.
        /// </summary>
        private bool        wasHandInProgress = true;
        
        private CardSprite  flop1;
        private CardSprite  flop2;
        private CardSprite  flop3;
        private CardSprite  turn;
        private CardSprite  river;

        /// <summary>
        /// Counts PrefabCreated callbacks from all loaders; exactly five triggers OnCardsLoaded,
        /// which expects one card per anchor.
        /// </summary>
        private int         numCardsLoaded;

        /// <summary>
        /// Set once the five sprites have been found; DisplayWinnerCards does nothing before then.
        /// </summary>
        private bool        allCardSpritesReady;



        private HandClarityFeature handClarityFeature;
        /// <summary>
        /// Starts as EmptyCancelable, so Cancel in OnDestroy always has an object to call.
        /// </summary>
        private ICancelable handClarityFeatureRequest = EmptyCancelable.Instance;
        
        void Awake()
        {
            AssertTrue(flop1Anchor != null, "this.flop1Anchor was null", "table", "cards");
            AssertTrue(flop2Anchor != null, "this.flop2Anchor was null", "table", "cards");
            AssertTrue(flop3Anchor != null, "this.flop3Anchor was null", "table", "cards");
            AssertTrue(streetAnchor != null, "this.streetAnchor was null", "table", "cards");
            AssertTrue(riverAnchor != null, "this.riverAnchor was null", "table", "cards");
            
            numCardsLoaded = 0;
            allCardSpritesReady = false;
            
            // Get the loaded items underneath me
            PrefabLoaderDependency[] loaders = gameObject.GetComponentsInChildren< PrefabLoaderDependency >();
            AssertTrue(null != loaders, "loaders was null", "prefab", "table", "cards");
            // The five card callbacks can come only from these loaders, so with none of them the
            // cards would never be set up.
            AssertTrue(0 < loaders.Length, "loaders.Length={0} <= 0", loaders.Length, "prefab", "table", "cards");
            
            foreach(PrefabLoaderDependency loader in loaders)
            {
                loader.PrefabCreated += OnCardLoaded;
            }

            // Until the callback sets handClarityFeature, SetCards and DisplayWinnerCards keep the
            // flip and gold-border flags at false.
            handClarityFeatureRequest = CasinoApp.instance.features.Request<HandClarityFeature>(OnHandClarityFeatureLoaded, false);
        }

        public void OnHandClarityFeatureLoaded(HandClarityFeature handClarityFeature)
        {
            this.handClarityFeature = handClarityFeature;
        }

        public void OnDestroy()
        {
            PrefabLoaderDependency[] loaders = gameObject.GetComponentsInChildren<PrefabLoaderDependency>();
            if(null != loaders)
            {
                foreach(PrefabLoaderDependency loader in loaders)
                {
                    loader.PrefabCreated -= OnCardLoaded;
                }
            }

            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            if(feature != null && feature.tableStateMachine != null)
            {
                feature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }

            // Cancels the feature request made in Awake when the object goes away.
            handClarityFeatureRequest.Cancel();
        }

        void OnEnable()
        {
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            if(feature == null || feature.tableStateMachine == null)
            {
                Log.instance.Error("TableCardsScript encountered invalid table feature instance, could not subscribe to game events");
                return;
            }

            // The subscription follows the enabled state: OnDisable and OnDestroy both
            // unsubscribe, so a disabled card display ignores table events.
            feature.tableStateMachine.SubscribeToAllEvents(this);
        }

        void OnDisable()
        {
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            if(feature != null && feature.tableStateMachine != null)
            {
                feature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }

        private void OnCardLoaded(GameObject prefabLoaded)
        {
            numCardsLoaded++;
            // Example: the flop1, flop2, flop3, street and river anchors each report once, and the
            // fifth callback starts setup; a sixth callback would push the count past five and
            // start nothing.
            if(numCardsLoaded == 5)
            {
                OnCardsLoaded();
            }
        }

        private void OnCardsLoaded()
        {
            // Repeats the count check, so a call made before all five cards exist returns without
            // fetching sprites.
            if(numCardsLoaded != 5)
                return;

            // Takes the first CardSprite under each anchor; each anchor is expected to hold
            // exactly one card prefab by now.
            flop1   = flop1Anchor.GetComponentInChildren<CardSprite>();
            flop2   = flop2Anchor.GetComponentInChildren<CardSprite>();
            flop3   = flop3Anchor.GetComponentInChildren<CardSprite>();
            turn    = streetAnchor.GetComponentInChildren<CardSprite>();
            river   = riverAnchor.GetComponentInChildren<CardSprite>();
            
            // Hide the cards. Let the GameState Decide what to show.
            flop1.gameObject.SetActive(false);
            flop2.gameObject.SetActive(false);
            flop3.gameObject.SetActive(false);
            turn.gameObject.SetActive(false);
            river.gameObject.SetActive(false);

            // Set before DetermineState, so the winning cards can be shown at once if the hand had
            // already ended while the prefabs were loading.
            allCardSpritesReady = true;

            // Events that came before loading finished changed nothing, because SetCards returns
            // while flop1 is null, so the current table state is applied here.
            DetermineState();
        }

        #region IEventListener implementation

        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            // Every event name gets the same handling: the whole display is rebuilt from the table
            // model.
            DetermineState();
        }
        
        private void DetermineState()
        {
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            AssertTrue(feature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "feature", "table", "cards");
            if(feature.table == null)
                return;

            //Play shuffle cards sfx when we know a hand is about to start
            if(!wasHandInProgress && feature.table.isHandInProgress && shuffleSound != null)
            {
                // Plays only when isHandInProgress turns from false to true between two checks.
                MasterAudio.PlaySoundAndForget(shuffleSound);
            }
            // Kept for the next call so that only the start of a hand is detected.
            wasHandInProgress = feature.table.isHandInProgress;

            SetCards(feature.table);
            
            // Winners are shown only after the hand is over and at least one community card was
            // dealt, so a hand that ends before the flop skips this.
            if(!feature.table.isHandInProgress && feature.table.activeCommunityCardCount > 0)
            {
                DisplayWinnerCards(feature.table);
            }
        }
        
        private void SetCards(PokerTableModel table)
        {
            // flop1 is null only before OnCardsLoaded has run, because all five sprites are
            // assigned together there.
            if(flop1 == null)
            {
                return;
            }

            // The one flag from HandClarityFeature sets the flip animation for all five slots, not
            // only the flop.
            bool showFlopCardFlip = false;
            if(handClarityFeature != null)
            {
                showFlopCardFlip = handClarityFeature.showNewOpponentReveal();
            }

            // Indexes 0 to 4 map to flop1, flop2, flop3, turn and river; a null card hides its
            // slot, which clears the board between hands.
            SmartfoxCard card = table.GetCommunityCardByIndex(0);
            if(null != card && null != flop1)
            {
                // The flip animation and sound play only when a slot goes from hidden to shown, so
                // repeated events for a card already on the board only refresh its face.
                if(!flop1.gameObject.activeSelf)
                {
                    flop1.gameObject.SetActive(true);
                    flop1.PlayCardFlipAnimation(showFlopCardFlip);
                    // flopSound plays only when the first flop card appears; the turn and river
                    // play cardFlipSound instead.
                    if(flopSound != null)
                    {
                        MasterAudio.PlaySoundAndForget(flopSound);
                    }
                }

                flop1.SetCard(card);
                // Registers the sprite against its card so RetrieveCardSprite can find it when
                // dimming or highlighting winning cards.
                CardMappingManager.RegisterCardSprite(flop1, flop1.cardDefinition);
            }
            else
            {
                flop1.gameObject.SetActive(false);
            }
              
            card = table.GetCommunityCardByIndex(1);
            if(null != card && null != flop2)
            {
                if(!flop2.gameObject.activeSelf)
                {
                    flop2.gameObject.SetActive(true);
                    flop2.PlayCardFlipAnimation(showFlopCardFlip);
                }
                flop2.SetCard(card);
                CardMappingManager.RegisterCardSprite(flop2, flop2.cardDefinition);
            }
            else
            {
                flop2.gameObject.SetActive(false);
            }
              
            card = table.GetCommunityCardByIndex(2);
            if(null != card && null != flop3)
            {
                if(!flop3.gameObject.activeSelf)
                {
                    flop3.gameObject.SetActive(true);
                    flop3.PlayCardFlipAnimation(showFlopCardFlip);
                }
                flop3.SetCard(card);
                CardMappingManager.RegisterCardSprite(flop3, flop3.cardDefinition);
            }
            else
            {
                flop3.gameObject.SetActive(false);
            }

            card = table.GetCommunityCardByIndex(3);
            if(null != card && null != turn)
            {
                if(!turn.gameObject.activeSelf)
                {
                    turn.gameObject.SetActive(true);
                    turn.PlayCardFlipAnimation(showFlopCardFlip);
                    if(cardFlipSound != null)
                    {
                        MasterAudio.PlaySoundAndForget(cardFlipSound);
                    }
                }
                turn.SetCard(card);
                CardMappingManager.RegisterCardSprite(turn, turn.cardDefinition);
            }
            else
            {
                turn.gameObject.SetActive(false);
            }
              
            card = table.GetCommunityCardByIndex(4);
            if(null != card && null != river)
            {

                if(!river.gameObject.activeSelf)
                {
                    river.gameObject.SetActive(true);
                    river.PlayCardFlipAnimation(showFlopCardFlip);
                    if(cardFlipSound != null)
                    {
                        MasterAudio.PlaySoundAndForget(cardFlipSound);
                    }
                }

                river.SetCard(card);
                CardMappingManager.RegisterCardSprite(river, river.cardDefinition);
            }
            else
            {
                river.gameObject.SetActive(false);
            }
        }

        private void ResetCardSprite(SmartfoxCard card)
        {
            // Cards with no registered sprite are skipped; a found sprite loses its glow and
            // animations, has its alpha restored and is dimmed.
            CardSprite cardSprite = CardMappingManager.RetrieveCardSprite(card);
            if (cardSprite != null)
            {
                cardSprite.SetCardGlow(false);
                cardSprite.StopAnimations();
                cardSprite.ResetAlpha();
                cardSprite.DimCard();
            }
        }
        
        private void DimPlayerHoleCards(PlayerData user)
        {
            // A missing user player is skipped, so the seat loop in DimAllHoleCards still runs.
            if(user == null)
            {
                return;
            }
            
            ResetCardSprite(user.firstHoleCard);
            ResetCardSprite(user.secondHoleCard);
        }
        
        private void DimAllHoleCards(PokerTableModel table)
        {
            // With no seat table, even the user's own hole cards stay as they are.
            if(table.holeCardsBySeat == null)
            {
                return;
            }

            // The user's own hole cards are dimmed on their own, apart from the entries in
            // holeCardsBySeat.
            DimPlayerHoleCards(table.UserPlayer);

            foreach(var kvp in table.holeCardsBySeat)
            {
                foreach(SmartfoxCard card in kvp.Value)
                {
                    ResetCardSprite(card);
                }
            }
        }
        
        private void DisplayWinnerCards(PokerTableModel table)
        {
            if(!allCardSpritesReady)
            {
                return;
            }
            List<PokerWinner> winners = table.winnerList;
            // No winner list, or an empty one, leaves every card as it is.
            if(winners == null || winners.Count == 0)
            {
                return;
            }

            bool showGoldBorders = false;
            bool showGoldBordersOnSignificantCards = false;
            if(handClarityFeature != null)
            {
                showGoldBorders = handClarityFeature.showGoldBorders();
                // Significant-card borders are checked only when gold borders are on at all, so
                // they are never shown without them.
                if(showGoldBorders)
                {
                    showGoldBordersOnSignificantCards = handClarityFeature.showGoldBordersOnSignificantCards();
                }
            }

            // Only the first winner decides which community cards stay lit in the first pass; the
            // cards of every winner are lit again in the loop below.
            PokerWinner processWinner = winners[0];
            // Pairs each community sprite with its card; only the keys are walked below.
            var communityCards = new Dictionary<CardSprite, Card>
            {
                {
                    this.flop1, (Card)this.flop1.cardDefinition
                },
                {
                    this.flop2, (Card)this.flop2.cardDefinition
                },
                {
                    this.flop3, (Card)this.flop3.cardDefinition
                },
                {
                    this.turn, (Card)this.turn.cardDefinition
                },
                {
                    this.river, (Card)this.river.cardDefinition
                }
            };

            // Dim all
            foreach(CardSprite sprite in communityCards.Keys)
            {
                sprite.ResetCardEffects();
                sprite.StopAnimations();

                // Community cards outside the first winner's hand are dimmed, and those in it are
                // undimmed.
                if(!processWinner.handCards.Contains(sprite.cardDefinition))
                {
                    sprite.ResetAlpha();
                    sprite.DimCard();
                }
                else
                {
                    sprite.UndimCard();
                }
            }

            // Hole cards are dimmed after the community pass, so the loop below can relight the
            // winning ones through their registered sprites.
            DimAllHoleCards(table);

            // Undim winners
            foreach(PokerWinner winner in winners)
            {
                SmartfoxCard[] processHandCards = winner.handCards.ToArray();

                // In this mode the glow goes only to the significant cards, plus the kicker when
                // showKicker is set; example: for a pair, the two paired cards and a shown kicker
                // glow, and the other hand cards are only undimmed.
                if (showGoldBordersOnSignificantCards)
                {
                    List<SmartfoxCard> significantCards = winner.significantCards;
                    SmartfoxCard kickerCard = winner.kickerCard;
                    // A kicker is added only when the winner flags it as shown and it is not null.
                    if (winner.showKicker && kickerCard != null)
                    {
                        significantCards.Add(kickerCard);
                    }

                    SmartfoxCard[] processSignificantCards = significantCards.ToArray();

                    foreach (SmartfoxCard card in processSignificantCards)
                    {
                        CardSprite cardSprite = CardMappingManager.RetrieveCardSprite(card);
                        if (cardSprite != null)
                        {
                            cardSprite.SetCardGlow(showGoldBordersOnSignificantCards);
                            cardSprite.ResetAlpha();
                            cardSprite.UndimCard();
                        }
                    }
                }

                foreach(SmartfoxCard card in processHandCards)
                {
                    CardSprite cardSprite = CardMappingManager.RetrieveCardSprite(card);
                    if(cardSprite != null)
                    {
                        // Without significant-card mode, every hand card gets the same glow, set
                        // by showGoldBorders.
                        if (!showGoldBordersOnSignificantCards)
                        {
                            cardSprite.SetCardGlow(showGoldBorders);
                        }
                        cardSprite.ResetAlpha();
                        cardSprite.UndimCard();
                    }
                }
            }
        }
        #endregion
    }
}
