using System.Collections.Generic;
using Wellezo.Casino.Platform.Poker;

namespace Wellezo.Poker.HandStrengthMeter
{
	/// <summary>
	/// Finds the best poker hand of up to five cards among the given cards, hole and community
	/// cards alike. With more than five cards every five-card choice is weighed; with fewer, the
	/// cards are taken as they are (so straights and flushes need five).
	/// </summary>
	public class BestHandCalculator
	{
		/// <summary>
		/// Weakest first; Hand compares and subtracts these values. TopPair is a pair that no other
		/// given card outranks; for deciding between hands it weighs the same as Pair.
		/// </summary>
		public enum BestHandType
		{
			Unknown,
			HighCard,
			Pair,
			TopPair,
			TwoPair,
			ThreeOfAKind,
			Straight,
			Flush,
			FullHouse,
			FourOfAKind,
			StraightFlush,
			RoyalFlush
		}

		public const int CardsInHand = 5;

		private const int AceHighValue = 14;
		private const int AceLowValue = 1;

		/// <summary>
		/// Marks the cards of the best hand as used (HandStrengthMeterCard.IsUsedInBestHand); the
		/// flags of the other cards are left as they were. No cards give Unknown.
		/// </summary>
		public BestHandResult CalculateBestHandForCards(List<HandStrengthMeterCard> cards)
		{
			if (cards == null || cards.Count == 0)
			{
				return new BestHandResult(BestHandType.Unknown, new List<HandStrengthMeterCard>(), 0, new List<int>());
			}

			BestHandResult best = null;
			if (cards.Count <= CardsInHand)
			{
				best = Evaluate(cards);
			}
			else
			{
				int[] chosen = new int[CardsInHand];
				best = FindBestCombination(cards, chosen, 0, 0, null);
			}

			if (best.GetBestHandType() == BestHandType.Pair && IsTopPair(best, cards))
			{
				best = new BestHandResult(BestHandType.TopPair, best.GetCardsInBestHand(), 2, best.GetRankValues());
			}

			foreach (HandStrengthMeterCard card in best.GetCardsInBestHand())
			{
				card.SetIsUsedInBestHandFlag(true);
			}
			return best;
		}

		public BestHandResult CalculateBestHandForCards(HandStrengthMeterCard[] cards)
		{
			return CalculateBestHandForCards(cards == null ? null : new List<HandStrengthMeterCard>(cards));
		}

		/// <summary>
		/// Above zero when a is the better hand, below zero when b is, zero for a tie (same weight
		/// of type and the same ranks card by card; suits never count).
		/// </summary>
		public static int CompareResults(BestHandResult a, BestHandResult b)
		{
			int typeDifference = TypeWeight(a.GetBestHandType()) - TypeWeight(b.GetBestHandType());
			if (typeDifference != 0)
			{
				return typeDifference;
			}

			List<int> ranksA = a.GetRankValues();
			List<int> ranksB = b.GetRankValues();
			for (int i = 0; i < ranksA.Count && i < ranksB.Count; i++)
			{
				if (ranksA[i] != ranksB[i])
				{
					return ranksA[i] - ranksB[i];
				}
			}
			return ranksA.Count - ranksB.Count;
		}

		/// <summary>
		/// TopPair is only a label on a pair, so both weigh the same.
		/// </summary>
		public static int TypeWeight(BestHandType type)
		{
			return type == BestHandType.TopPair ? (int)BestHandType.Pair : (int)type;
		}

		private BestHandResult FindBestCombination(List<HandStrengthMeterCard> cards, int[] chosen, int depth, int start, BestHandResult best)
		{
			if (depth == CardsInHand)
			{
				List<HandStrengthMeterCard> combination = new List<HandStrengthMeterCard>(CardsInHand);
				foreach (int index in chosen)
				{
					combination.Add(cards[index]);
				}
				BestHandResult result = Evaluate(combination);
				return (best == null || CompareResults(result, best) > 0) ? result : best;
			}

			for (int i = start; i <= cards.Count - (CardsInHand - depth); i++)
			{
				chosen[depth] = i;
				best = FindBestCombination(cards, chosen, depth + 1, i + 1, best);
			}
			return best;
		}

		/// <summary>
		/// Weighs at most five cards as one hand.
		/// </summary>
		private BestHandResult Evaluate(List<HandStrengthMeterCard> cards)
		{
			// Cards of one rank grouped together, groups ordered by size and then by rank.
			List<List<HandStrengthMeterCard>> groups = GroupByRank(cards);

			bool isFlush = cards.Count == CardsInHand && IsOneSuit(cards);
			int straightHigh = cards.Count == CardsInHand && groups.Count == CardsInHand ? StraightHighValue(groups) : 0;

			if (straightHigh > 0)
			{
				List<HandStrengthMeterCard> ordered = new List<HandStrengthMeterCard>(CardsInHand);
				List<int> values = new List<int>(CardsInHand);
				foreach (List<HandStrengthMeterCard> group in groups)
				{
					ordered.Add(group[0]);
					values.Add((int)group[0].rank);
				}
				if (straightHigh == 5 && values[0] == AceHighValue)
				{
					// Five-high straight: the ace plays low, at the end.
					ordered.Add(ordered[0]);
					ordered.RemoveAt(0);
					values.RemoveAt(0);
					values.Add(AceLowValue);
				}

				BestHandType type = BestHandType.Straight;
				if (isFlush)
				{
					type = straightHigh == AceHighValue ? BestHandType.RoyalFlush : BestHandType.StraightFlush;
				}
				return new BestHandResult(type, ordered, CardsInHand, values);
			}

			List<HandStrengthMeterCard> orderedCards = new List<HandStrengthMeterCard>(cards.Count);
			List<int> rankValues = new List<int>(cards.Count);
			foreach (List<HandStrengthMeterCard> group in groups)
			{
				orderedCards.AddRange(group);
				foreach (HandStrengthMeterCard card in group)
				{
					rankValues.Add((int)card.rank);
				}
			}

			if (isFlush)
			{
				return new BestHandResult(BestHandType.Flush, orderedCards, CardsInHand, rankValues);
			}

			int largest = groups[0].Count;
			int second = groups.Count > 1 ? groups[1].Count : 0;
			if (largest == 4)
			{
				return new BestHandResult(BestHandType.FourOfAKind, orderedCards, 4, rankValues);
			}
			if (largest == 3 && second >= 2)
			{
				return new BestHandResult(BestHandType.FullHouse, orderedCards, 5, rankValues);
			}
			if (largest == 3)
			{
				return new BestHandResult(BestHandType.ThreeOfAKind, orderedCards, 3, rankValues);
			}
			if (largest == 2 && second == 2)
			{
				return new BestHandResult(BestHandType.TwoPair, orderedCards, 4, rankValues);
			}
			if (largest == 2)
			{
				return new BestHandResult(BestHandType.Pair, orderedCards, 2, rankValues);
			}
			return new BestHandResult(BestHandType.HighCard, orderedCards, 1, rankValues);
		}

		private static List<List<HandStrengthMeterCard>> GroupByRank(List<HandStrengthMeterCard> cards)
		{
			Dictionary<Card.Rank, List<HandStrengthMeterCard>> byRank = new Dictionary<Card.Rank, List<HandStrengthMeterCard>>();
			foreach (HandStrengthMeterCard card in cards)
			{
				List<HandStrengthMeterCard> group;
				if (!byRank.TryGetValue(card.rank, out group))
				{
					group = new List<HandStrengthMeterCard>();
					byRank[card.rank] = group;
				}
				group.Add(card);
			}

			List<List<HandStrengthMeterCard>> groups = new List<List<HandStrengthMeterCard>>(byRank.Values);
			groups.Sort((a, b) =>
			{
				if (a.Count != b.Count)
				{
					return b.Count - a.Count;
				}
				return (int)b[0].rank - (int)a[0].rank;
			});
			return groups;
		}

		private static bool IsOneSuit(List<HandStrengthMeterCard> cards)
		{
			Card.Suit suit = cards[0].suit;
			foreach (HandStrengthMeterCard card in cards)
			{
				if (card.suit != suit)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Top value of a straight made by five groups of distinct ranks ordered high to low, 5 for
		/// a five-high straight with the ace low, 0 when the ranks are not in a row.
		/// </summary>
		private static int StraightHighValue(List<List<HandStrengthMeterCard>> groups)
		{
			int high = (int)groups[0][0].rank;
			int low = (int)groups[groups.Count - 1][0].rank;
			if (high - low == CardsInHand - 1)
			{
				return high;
			}

			// A-5-4-3-2: the ace on top, the rest 5 down to 2.
			if (high == AceHighValue && (int)groups[1][0].rank == 5 && low == 2)
			{
				return 5;
			}
			return 0;
		}

		/// <summary>
		/// A pair is the top pair when none of the given cards outranks it.
		/// </summary>
		private static bool IsTopPair(BestHandResult pair, List<HandStrengthMeterCard> cards)
		{
			Card.Rank pairRank = pair.GetCardsInBestHand()[0].rank;
			foreach (HandStrengthMeterCard card in cards)
			{
				if (card.rank > pairRank)
				{
					return false;
				}
			}
			return true;
		}
	}
}
