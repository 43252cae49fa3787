/*
 * Scores how strong a poker hand is as a float, from two hole cards alone or from hole cards plus
 * three to five community cards. HandWithCards builds a Hand, which keeps its own list copy after
 * clearing each card's usedInBestHand flag; GetHandStrengthValue then picks a path by card count.
 * Two cards go to the preflop percentage table, indexed by dealt player count and card pair. Five
 * to seven cards go through BestHandCalculator twice, once for the full hand and once for the
 * board alone, add a share of outs from GetOutsForCurrentCards, and scale the result by players
 * still in the hand. GetOutsForCurrentCards reads bestHandType, which GetHandStrengthValue stores
 * just before calling it.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Platform.Poker;

namespace Wellezo.Poker.HandStrengthMeter
{
	public class Hand
	{
		/// <summary>
		/// Log channel name passed with every Channel log call in this class.
		/// </summary>
		public static readonly string Channel = "HSM";

		/// <summary>
		/// Own copy of the list given to the constructor; indices 0 and 1 are read as hole cards
		/// and the rest as community cards.
		/// </summary>
		private List<HandStrengthMeterCard> cards;
		/// <summary>
		/// Stays Unknown until GetHandStrengthValue runs its five-to-seven-card path;
		/// GetOutsForCurrentCards compares each candidate hand against it.
		/// </summary>
		private BestHandCalculator.BestHandType bestHandType = BestHandCalculator.BestHandType.Unknown;
		/// <summary>
		/// Read only by the preflop lookup, where it picks the table row and must be 2 to 9.
		/// </summary>
		private int playersDealtInThisHand;
		/// <summary>
		/// Read only by the post-flop path, where it scales the result.
		/// </summary>
		private int playersStillInHand;

		/**
		 * Constructor is private to encourage users to utilize the static "HandWithCards" method
		 */
		private Hand(List<HandStrengthMeterCard> cards, int playersDealtInThisHand, int playersStillInHand)
		{
			// clear isUsedInBestHand flag(may not be necessary, but lets safeguard against possibility of problems)
			foreach (HandStrengthMeterCard card in cards)
			{
				card.ClearIsUsedInBestHandFlag();
			}

			// The flags cleared above belong to the caller's card objects, since only the list is
			// copied here; later adds or removes on the caller's list don't reach this hand.
			this.cards = new List<HandStrengthMeterCard>(cards);
			bestHandType = BestHandCalculator.BestHandType.Unknown;
			this.playersDealtInThisHand = playersDealtInThisHand;
			this.playersStillInHand = playersStillInHand;
		}

		/// <summary>
		/// Returns the internal list itself, so a caller adding or removing cards changes what
		/// GetHandStrengthValue sees.
		/// </summary>
		public List<HandStrengthMeterCard> GetCards()
		{
			return cards;
		}

		public BestHandCalculator.BestHandType GetBestHandType()
		{
			return bestHandType;
		}

		/// <summary>
		/// Both overloads end in the constructor's copy, so the hand never keeps the caller's array
		/// or list.
		/// </summary>
		public static Hand HandWithCards(HandStrengthMeterCard[] cards, int playersDealtInThisHand, int playersStillInHand)
		{
			List<HandStrengthMeterCard> tempCards = new List<HandStrengthMeterCard>(cards);
			return new Hand(tempCards, playersDealtInThisHand, playersStillInHand);
		}

		public static Hand HandWithCards(List<HandStrengthMeterCard> cards, int playersDealtInThisHand, int playersStillInHand)
		{
			return new Hand(cards, playersDealtInThisHand, playersStillInHand);
		}

		/// <summary>
		/// Dispatches on card count: 2 uses the preflop table, 5 to 7 the post-flop formula, and
		/// any other count logs an error and returns 0.
		/// </summary>
		public float GetHandStrengthValue()
		{
			int cardCount = cards.Count;
			switch (cards.Count)
			{
				case 2:
					{
						// lookup table
						float strength = GetPreflopHandStrength();
						Singleton<Log>.instance.Channel(Channel, "Exit getHandStrengthValue, preflopStrength =" + strength);
						return strength;
					}

				case 5:
				case 6:
				case 7:
					{
						// determine best hand for YOUR cards
						BestHandResult bestHandResult = Singleton<BestHandCalculator>.instance.CalculateBestHandForCards(cards);
						bestHandType = bestHandResult.GetBestHandType();

						// determine possible outs to another best hand
						List<HandStrengthMeterCard> possibleOuts = GetOutsForCurrentCards();
						Singleton<Log>.instance.Channel(Channel, "Hand: Possible outs - " + possibleOuts);

						// Chance that one unseen card is an out, taken over all cards not in this
						// hand; e.g. 9 outs with 6 cards known gives 9 / 46 ≈ 0.196. With 7 cards
						// the outs list is empty, so this is 0.
						float outsStrength = ((float)possibleOuts.Count) / (52 - cards.Count);

						// determine best hand for COMMUNITY cards
						List<HandStrengthMeterCard> communityCards = new List<HandStrengthMeterCard>(5);
						// Builds fresh objects from suit and rank, so anything the calculator does
						// to these cards stays off this hand's own list.
						for (int i = 2; i < cardCount; i++)
						{
							HandStrengthMeterCard card = cards[i];
							communityCards.Add(new HandStrengthMeterCard(card.suit, card.rank));
						}
						BestHandResult communityHandResult = Singleton<BestHandCalculator>.instance.CalculateBestHandForCards(communityCards);
						BestHandCalculator.BestHandType communityBestHandType = communityHandResult.GetBestHandType();

						// determine score contribution from having the best community hand
						int communityuserDifference = ((int)bestHandType - (int)communityBestHandType) / 2;

						Singleton<Log>.instance.Channel(Channel, "Your strength: " + bestHandResult + "\n Community strength: " + communityHandResult);

						// Increase hand strength when players have fewer than 5 players left in hand
						float playersInHandModifier = (5.0f - playersStillInHand) * 0.05f;
						// The hand-type gap is halved with integer division, so a gap of 3 gives 1
						// and a gap of 1 gives 0; only when that is 0 does the hand's own enum
						// value times 0.05 count instead. The player modifier is 1 at five players
						// and shrinks above that, e.g. 7 players gives 0.9. Example: gap term 1,
						// outs 0.196, 3 players still in, modifier 1.1, so (0.2 + 0.196) × 1.1 ≈
						// 0.436.
						float strength = (0.2f * communityuserDifference + outsStrength + (communityuserDifference == 0 ? (int)bestHandType * 0.05f : 0)) * (1 + playersInHandModifier);
						// Caps this path's result at 0.95; nothing here raises a low or negative
						// value.
						if (strength > 0.95)
							strength = 0.95f;

						Singleton<Log>.instance.Channel(Channel, "Exit getHandStrengthValue, strength=" + strength);

						return strength;
					}

				default:
					{
						Singleton<Log>.instance.Error("Hand: Attempting to get hand strength for an unsupported number of cards={0}", cards);
						return 0;
					}
			}
		}

		/// <summary>
		/// Maps the two hole cards to a column of preflopData and the dealt player count to its
		/// row, returning the entry divided by 100.
		/// </summary>
		private float GetPreflopHandStrength()
		{
			HandStrengthMeterCard holeCard1 = cards[0];
			HandStrengthMeterCard holeCard2 = cards[1];

			bool suited = holeCard1.suit == holeCard2.suit;
			int players = playersDealtInThisHand;
			int rank1 = (int)holeCard1.rank;
			int rank2 = (int)holeCard2.rank;

			// Data is only for Texas holdem and it only makes sense with at least one other player and your cards are above 2
			if (players < 2 || players > 9 || rank1 < 2 || rank2 < 2)
			{
				return 0;
			}

			// x is the lower rank and y the higher, both shifted so rank 2 becomes 0 and rank 14
			// becomes 12.
			int index, x, y;
			if (rank1 > rank2)
			{
				x = rank2 - 2;
				y = rank1 - 2;
			}
			else
			{
				x = rank1 - 2;
				y = rank2 - 2;
			}

			// Unsuited hands come first, followed by the suited hands
			if (suited)
			{
				// Suited hands always have x < y, so row x holds 12 - x entries placed after the
				// 91 unsuited ones; e.g. ranks 14 and 13 suited give x = 11, y = 12 and index 90 +
				// 66 + 12 = 168.
				index = 90 + x * (23 - x) / 2 + y;
			}
			else
			{
				// Unsuited hands, pairs included, use y ≥ x, so row x holds 13 - x entries filling
				// indices 0 to 90; e.g. ranks 14 and 13 offsuit give 77 + 12 = 89, and a pair of
				// 14s gives 78 + 12 = 90.
				index = (x * (25 - x) / 2) + y;
			}

			// Row players - 2, so 2 players is row 0 and 9 players is row 7.
			return preflopData[players - 2, index] / 100f;
		}

		/// <summary>
		/// Tries each of the 52 suit and rank combinations not already held, counting those that
		/// lift the hand type above bestHandType with the hole cards taking part. After
		/// construction alone, bestHandType still holds Unknown.
		/// </summary>
		public List<HandStrengthMeterCard> GetOutsForCurrentCards()
		{
			List<HandStrengthMeterCard> outs = new List<HandStrengthMeterCard>();
			int cardCount = cards.Count;
			if (cardCount == 7)
			{
				// no more cards to come
				return outs;
			}

			// Lookup set for skipping candidates already in the hand; a match depends on the card
			// type's equality.
			HashSet<HandStrengthMeterCard> cardsInHand = new HashSet<HandStrengthMeterCard>(cards);
			// Fresh copies reused in every candidate list, which is why their flags are cleared
			// before each calculation.
			List<HandStrengthMeterCard> currentCards = new List<HandStrengthMeterCard>(cardCount);
			foreach (HandStrengthMeterCard card in cards)
			{
				currentCards.Add(new HandStrengthMeterCard(card.suit, card.rank));
			}

			for (int suitValue = 0; suitValue <= 3; suitValue++)
			{
				Card.Suit suit = (Card.Suit)suitValue;
				for (int rankValue = 2; rankValue <= 14; rankValue++)
				{
					Card.Rank rank = (Card.Rank)rankValue;
					HandStrengthMeterCard candidate = HandStrengthMeterCard.cardWithSuitAndRank(suit, rank);
					if (cardsInHand.Contains(candidate))
					{
						continue;
					}

					List<HandStrengthMeterCard> candidateCards = new List<HandStrengthMeterCard>(cardCount + 1);
					candidateCards.AddRange(currentCards);
					candidateCards.Add(candidate);
					// Clears flags on the shared copies and on the candidate, so each calculation
					// starts with none set.
					ClearFlagsForCards(candidateCards);

					BestHandResult candidateResult = Singleton<BestHandCalculator>.instance.CalculateBestHandForCards(candidateCards);
					BestHandCalculator.BestHandType candidateHandType = candidateResult.GetBestHandType();
					// Only candidates that raise the hand type are considered; whether one counts
					// as an out then depends on the new type.
					if (candidateHandType > bestHandType)
					{
						switch (candidateHandType)
						{
							case BestHandCalculator.BestHandType.HighCard:
								break;

							case BestHandCalculator.BestHandType.Pair:
							case BestHandCalculator.BestHandType.TopPair:
								// the pair must be made with a hole card and not be beaten by the board
								if (HandContainsRankOfCardBetween(candidate, 0, 2) && CardRankBetterOrEqualToAllCommunityCards(candidate))
								{
									outs.Add(candidate);
								}
								break;

							case BestHandCalculator.BestHandType.TwoPair:
								if (HandContainsRankOfCardBetween(candidate, 0, 2))
								{
									// Takes the best hand's first card as the other pair, or its
									// third card when the first shares the candidate's rank; this
									// relies on the calculator's card order.
									HandStrengthMeterCard otherPairCard = candidateResult.GetCardsInBestHand()[0];
									if (otherPairCard.rank == candidate.rank)
									{
										otherPairCard = candidateResult.GetCardsInBestHand()[2];
									}

									// The range (0, 1) checks only the first hole card; when it
									// lacks the other pair's rank, the candidate must also tie or
									// beat every board rank.
									if (!HandContainsRankOfCardBetween(otherPairCard, 0, 1))
									{
										if (CardRankBetterOrEqualToAllCommunityCards(candidate))
										{
											outs.Add(candidate);
										}
									}
									else
									{
										outs.Add(candidate);
									}
								}
								break;

							case BestHandCalculator.BestHandType.ThreeOfAKind:
							case BestHandCalculator.BestHandType.FourOfAKind:
								// Trips or quads count when the candidate's rank matches either
								// hole card.
								if (HandContainsRankOfCardBetween(candidate, 0, 2))
								{
									outs.Add(candidate);
								}
								break;

							case BestHandCalculator.BestHandType.Straight:
							case BestHandCalculator.BestHandType.Flush:
							case BestHandCalculator.BestHandType.FullHouse:
							case BestHandCalculator.BestHandType.StraightFlush:
							case BestHandCalculator.BestHandType.RoyalFlush:
								// one of the hole cards must be part of the best hand
								if (candidateResult.GetCardsInBestHand().Contains(cards[0]) || candidateResult.GetCardsInBestHand().Contains(cards[1]))
								{
									outs.Add(candidate);
								}
								break;

							default:
								break;
						}
					}
				}
			}

			return outs;
		}

		/// <summary>
		/// Looks for the card's rank in cards[startIndex] to cards[endIndex - 1]. endIndex is
		/// exclusive in the loop but must also be below the card count, so (0, 2) needs at least
		/// three cards. Out-of-range input is logged and gives false.
		/// </summary>
		private bool HandContainsRankOfCardBetween(HandStrengthMeterCard card, int startIndex, int endIndex)
		{
			int cardCount = cards.Count;
			if (startIndex < 0 || endIndex < 0 || startIndex >= cardCount || endIndex >= cardCount || startIndex > endIndex)
			{
				Singleton<Log>.instance.Channel(Channel, "Hand: Wierd inputs put into card exists between indicies: " + startIndex + " and " + endIndex);
				return false;
			}

			Card.Rank rank = card.rank;
			for (int i = startIndex; i < endIndex; i++)
			{
				HandStrengthMeterCard handCard = cards[i];
				if (handCard.rank == rank)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when no community card, index 2 onward, has a strictly higher rank, so ties pass;
		/// with two or fewer cards there is no board and it returns true.
		/// </summary>
		private bool CardRankBetterOrEqualToAllCommunityCards(HandStrengthMeterCard card)
		{
			int cardCount = cards.Count;
			if (cardCount <= 2)
			{
				return true;
			}

			for (int i = 2; i < cardCount; i++)
			{
				HandStrengthMeterCard communityCard = cards[i];
				if (communityCard.rank > card.rank)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Resets the flag on each card in place; a null list is ignored.
		/// </summary>
		public static void ClearFlagsForCards(List<HandStrengthMeterCard> cards)
		{
			if (cards == null)
			{
				return;
			}

			foreach (HandStrengthMeterCard card in cards)
			{
				card.ClearIsUsedInBestHandFlag();
			}
		}

		// preflop strength percentages, one row per player count from 2 to 9; unsuited hands first, then suited hands
		private static readonly int[,] preflopData = new int[,]{
		    /* 2 players */    {61, 31, 29, 30, 29, 30, 30, 31, 34, 39, 43, 49, 61, 66, 34, 33, 32, 30, 31, 32, 34, 41, 44, 49, 61, 67, 38, 34, 33, 33, 33, 36, 41, 45, 51, 63, 70, 40, 37, 36, 36, 38, 44, 47, 53, 64, 72, 42, 40, 39, 40, 44, 48, 53, 65, 74, 45, 42, 42, 48, 49, 55, 67, 77, 49, 46, 50, 52, 57, 68, 78, 51, 53, 55, 59, 68, 81, 60, 61, 66, 73, 83, 66, 68, 75, 84, 70, 75, 85, 77, 88, 40, 39, 40, 39, 41, 41, 42, 45, 49, 53, 57, 68, 43, 42, 42, 43, 41, 42, 45, 50, 53, 58, 66, 47, 44, 44, 44, 44, 47, 52, 54, 60, 69, 49, 48, 46, 46, 48, 54, 56, 62, 71, 50, 50, 49, 51, 53, 57, 61, 70, 52, 51, 52, 57, 59, 62, 70, 55, 55, 58, 60, 64, 72, 59, 59, 62, 65, 73, 67, 68, 69, 77, 69, 72, 77, 74, 78, 79},
		    /* 3 players */    {44, 14, 13, 14, 13, 13, 14, 14, 16, 20, 23, 29, 43, 48, 16, 16, 15, 14, 14, 15, 17, 21, 24, 30, 43, 54, 20, 16, 16, 15, 16, 18, 22, 25, 32, 46, 58, 22, 19, 18, 18, 19, 24, 27, 34, 48, 60, 23, 21, 21, 21, 24, 28, 35, 49, 66, 26, 24, 24, 28, 31, 37, 52, 68, 28, 28, 30, 33, 39, 53, 73, 33, 36, 38, 42, 56, 78, 45, 48, 52, 63, 81, 52, 58, 67, 84, 61, 69, 87, 73, 91, 22, 22, 22, 22, 21, 22, 23, 26, 31, 34, 40, 53, 25, 25, 23, 24, 23, 24, 26, 32, 35, 42, 54, 28, 26, 25, 26, 25, 28, 33, 36, 42, 55, 30, 29, 29, 29, 30, 37, 38, 46, 58, 33, 32, 31, 32, 35, 40, 47, 58, 35, 34, 35, 40, 41, 47, 60, 39, 38, 42, 46, 49, 63, 43, 46, 48, 53, 63, 54, 55, 61, 68, 60, 63, 73, 66, 74, 75},
		    /* 4 players */    {34, 9, 8, 8, 8, 7, 8, 8, 10, 13, 15, 19, 31, 39, 10, 9, 9, 8, 8, 9, 10, 13, 16, 20, 33, 43, 12, 10, 10, 9, 9, 11, 15, 17, 22, 34, 47, 14, 12, 11, 11, 12, 16, 18, 23, 37, 50, 15, 13, 14, 13, 15, 20, 24, 37, 55, 17, 16, 16, 19, 21, 27, 40, 59, 20, 19, 22, 24, 29, 42, 64, 25, 26, 28, 33, 45, 70, 36, 37, 42, 53, 75, 42, 48, 59, 80, 51, 62, 84, 66, 88, 16, 15, 16, 14, 15, 15, 16, 18, 21, 25, 29, 42, 18, 17, 17, 15, 15, 17, 18, 24, 25, 31, 44, 20, 19, 18, 18, 17, 19, 24, 27, 32, 45, 23, 20, 21, 22, 22, 25, 29, 34, 47, 24, 23, 23, 24, 26, 29, 36, 49, 26, 25, 25, 28, 31, 38, 51, 30, 30, 32, 36, 40, 52, 35, 36, 40, 43, 53, 44, 45, 49, 60, 51, 55, 64, 59, 67, 71},
		    /* 5 players */    {28, 6, 6, 6, 5, 5, 5, 6, 7, 9, 10, 13, 24, 32, 7, 7, 6, 6, 6, 6, 7, 9, 11, 14, 25, 36, 9, 8, 7, 6, 7, 8, 10, 12, 15, 26, 40, 10, 9, 8, 8, 8, 10, 13, 17, 30, 44, 11, 10, 10, 10, 12, 14, 18, 30, 49, 13, 12, 12, 14, 16, 20, 33, 53, 15, 15, 17, 19, 22, 35, 56, 19, 21, 22, 26, 38, 65, 28, 31, 35, 46, 70, 36, 41, 53, 76, 45, 57, 80, 61, 86, 12, 12, 12, 11, 10, 12, 13, 14, 16, 20, 24, 35, 14, 14, 13, 12, 13, 13, 13, 17, 20, 25, 35, 17, 14, 14, 14, 13, 15, 18, 20, 26, 38, 18, 17, 16, 15, 16, 19, 23, 28, 40, 19, 19, 19, 18, 21, 24, 28, 41, 21, 21, 21, 23, 26, 30, 44, 25, 22, 27, 29, 31, 45, 27, 32, 33, 37, 48, 37, 40, 44, 53, 44, 49, 58, 52, 61, 66},
		    /* 6 players */    {24, 5, 5, 5, 4, 4, 4, 4, 5, 7, 8, 11, 20, 26, 6, 5, 5, 5, 4, 5, 5, 7, 9, 11, 21, 31, 7, 6, 5, 5, 5, 6, 7, 10, 12, 23, 33, 8, 7, 7, 6, 7, 9, 11, 13, 24, 37, 9, 8, 8, 8, 9, 11, 15, 24, 44, 10, 9, 10, 11, 13, 16, 28, 45, 13, 12, 14, 15, 18, 31, 52, 16, 18, 19, 22, 32, 58, 24, 26, 29, 41, 65, 32, 36, 47, 71, 40, 52, 78, 56, 84, 11, 10, 11, 9, 10, 10, 11, 13, 16, 17, 20, 32, 14, 13, 11, 12, 11, 12, 13, 16, 18, 22, 32, 15, 13, 12, 13, 13, 13, 17, 18, 22, 34, 15, 14, 14, 14, 15, 17, 20, 24, 35, 17, 15, 16, 17, 19, 21, 25, 34, 18, 18, 19, 21, 22, 27, 39, 22, 21, 24, 26, 30, 38, 24, 28, 29, 31, 41, 33, 36, 41, 50, 40, 43, 54, 46, 58, 63},
		    /* 7 players */    {20, 4, 4, 3, 3, 3, 3, 3, 4, 6, 7, 9, 16, 22, 5, 4, 4, 3, 3, 4, 4, 6, 7, 10, 18, 26, 6, 5, 4, 4, 4, 5, 6, 8, 11, 19, 28, 7, 6, 5, 5, 5, 7, 8, 11, 21, 32, 8, 7, 7, 6, 7, 9, 12, 20, 37, 9, 8, 8, 9, 11, 13, 23, 41, 11, 10, 11, 13, 15, 25, 45, 13, 15, 15, 18, 27, 53, 20, 23, 27, 36, 62, 27, 31, 43, 67, 35, 46, 75, 52, 82, 9, 10, 9, 9, 8, 9, 10, 11, 14, 17, 17, 27, 11, 12, 10, 10, 9, 10, 11, 13, 16, 20, 27, 13, 11, 11, 11, 10, 11, 13, 16, 19, 28, 14, 13, 11, 13, 13, 15, 17, 22, 31, 15, 14, 13, 15, 18, 17, 23, 30, 17, 15, 15, 18, 20, 24, 33, 20, 18, 20, 22, 25, 36, 21, 24, 25, 29, 39, 29, 30, 35, 43, 37, 41, 50, 43, 53, 60},
		    /* 8 players */    {17, 3, 3, 3, 2, 3, 2, 3, 4, 4, 6, 8, 13, 18, 4, 4, 3, 3, 3, 3, 4, 5, 5, 8, 14, 21, 5, 4, 4, 3, 3, 3, 5, 6, 8, 16, 25, 6, 5, 4, 4, 4, 6, 7, 9, 17, 29, 7, 6, 5, 5, 6, 7, 10, 17, 33, 8, 6, 6, 7, 9, 11, 19, 36, 10, 8, 9, 10, 12, 21, 43, 12, 13, 14, 16, 23, 51, 18, 19, 22, 32, 58, 25, 27, 39, 65, 32, 44, 73, 50, 82, 8, 8, 8, 8, 8, 8, 8, 9, 11, 12, 16, 23, 9, 10, 9, 8, 8, 8, 9, 12, 13, 16, 24, 11, 10, 9, 9, 9, 10, 12, 14, 17, 24, 13, 11, 11, 10, 11, 13, 13, 17, 27, 14, 12, 12, 11, 14, 15, 19, 27, 14, 15, 15, 16, 16, 20, 29, 16, 16, 19, 20, 21, 31, 20, 21, 22, 25, 33, 26, 29, 31, 41, 32, 37, 46, 38, 50, 56},
		    /* 9 players */    {16, 3, 3, 3, 2, 2, 2, 2, 3, 4, 5, 6, 12, 18, 3, 3, 3, 3, 2, 3, 3, 4, 5, 6, 12, 19, 5, 4, 3, 3, 3, 3, 4, 5, 7, 14, 24, 5, 4, 4, 3, 4, 4, 6, 8, 15, 27, 6, 5, 4, 4, 5, 6, 8, 14, 29, 7, 5, 6, 6, 7, 10, 17, 35, 8, 7, 8, 9, 11, 18, 40, 10, 11, 11, 13, 20, 44, 16, 17, 20, 29, 56, 22, 25, 35, 63, 30, 41, 71, 48, 81, 8, 8, 7, 7, 6, 7, 8, 9, 10, 12, 15, 21, 10, 10, 9, 8, 7, 9, 9, 11, 11, 14, 20, 10, 10, 9, 8, 8, 10, 12, 13, 15, 23, 11, 10, 10, 9, 9, 11, 14, 16, 25, 12, 11, 11, 11, 13, 14, 17, 23, 13, 12, 12, 14, 15, 19, 25, 15, 16, 17, 19, 19, 29, 19, 19, 21, 23, 30, 25, 27, 27, 39, 30, 35, 45, 37, 50, 54}};
	}
}
