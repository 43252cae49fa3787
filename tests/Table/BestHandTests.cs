/*
 * Checks two hand evaluators against fixed card sets. PokerHand, built from SmartfoxCard arrays or
 * lists, is checked for its hand type, its five chosen cards in order, and CompareTo between
 * showdown hands. BestHandCalculator takes HandStrengthMeterCard lists and is checked for its hand
 * type and for which input cards it marks as used. The kicker test gives several hands one
 * five-card board, so only their two hole cards differ, then hands them to PokerWinner to check
 * the kicker shown and the banner key picked.
 */
using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Poker;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.HandStrengthMeter;
using Xunit;

namespace Tests.Table
{
    /// <summary>
    /// The best five-card hand out of hole and community cards (BestHandCalculator), and how two
    /// showdown hands compare (PokerHand): types, ties and kickers.
    /// </summary>
    public class BestHandTests
    {
        /// <summary>
        /// Takes rank then suit, the reverse of the HandStrengthMeterCard constructor used below.
        /// </summary>
        private static SmartfoxCard C(Card.Rank rank, Card.Suit suit)
        {
            return new SmartfoxCard(rank, suit);
        }

        /// <summary>
        /// Wraps the cards in an array for PokerHand; the kicker test passes Lists to PokerHand
        /// directly instead.
        /// </summary>
        private static PokerHand Hand(params SmartfoxCard[] cards)
        {
            return new PokerHand(cards);
        }

        [Fact]
        public void PicksTheBestFiveOfSevenCards()
        {
            // Two sets of trips: the full house is the higher trips over a pair of the lower.
            PokerHand fullHouse = Hand(C(Card.Rank.King, Card.Suit.Spades), C(Card.Rank.King, Card.Suit.Hearts),
                C(Card.Rank.King, Card.Suit.Clubs), C(Card.Rank.Four, Card.Suit.Spades), C(Card.Rank.Four, Card.Suit.Hearts),
                C(Card.Rank.Four, Card.Suit.Clubs), C(Card.Rank.Two, Card.Suit.Diamonds));
            Assert.Equal(BestHandCalculator.BestHandType.FullHouse, fullHouse.handType);
            // The five cards come back in playing order: the three kings, then two fours from the
            // lower trips, with the deuce left out.
            Assert.Equal(new[] { Card.Rank.King, Card.Rank.King, Card.Rank.King, Card.Rank.Four, Card.Rank.Four },
                fullHouse.cards.ConvertAll(c => c.rank).ToArray());

            // A flush and a straight in the same seven cards: the straight flush wins out.
            PokerHand straightFlush = Hand(C(Card.Rank.Nine, Card.Suit.Hearts), C(Card.Rank.Eight, Card.Suit.Hearts),
                C(Card.Rank.Seven, Card.Suit.Hearts), C(Card.Rank.Six, Card.Suit.Hearts), C(Card.Rank.Five, Card.Suit.Hearts),
                C(Card.Rank.Ace, Card.Suit.Hearts), C(Card.Rank.Ten, Card.Suit.Spades));
            Assert.Equal(BestHandCalculator.BestHandType.StraightFlush, straightFlush.handType);
            // The ace of hearts is a heart but cannot extend the run, so the straight flush tops
            // out at nine, held first in cards.
            Assert.Equal(Card.Rank.Nine, straightFlush.cards[0].rank);

            PokerHand royal = Hand(C(Card.Rank.Ace, Card.Suit.Spades), C(Card.Rank.King, Card.Suit.Spades),
                C(Card.Rank.Queen, Card.Suit.Spades), C(Card.Rank.Jack, Card.Suit.Spades), C(Card.Rank.Ten, Card.Suit.Spades),
                C(Card.Rank.Two, Card.Suit.Hearts), C(Card.Rank.Three, Card.Suit.Clubs));
            // An ace-high straight flush is typed RoyalFlush, apart from StraightFlush.
            Assert.Equal(BestHandCalculator.BestHandType.RoyalFlush, royal.handType);

            // The ace plays low in a five-high straight, which loses to a six-high one.
            PokerHand wheel = Hand(C(Card.Rank.Ace, Card.Suit.Spades), C(Card.Rank.Two, Card.Suit.Hearts),
                C(Card.Rank.Three, Card.Suit.Clubs), C(Card.Rank.Four, Card.Suit.Diamonds), C(Card.Rank.Five, Card.Suit.Spades),
                C(Card.Rank.King, Card.Suit.Hearts), C(Card.Rank.Nine, Card.Suit.Clubs));
            // Same cards as the wheel with the ace swapped for a six, so only the straight's top
            // card differs.
            PokerHand sixHigh = Hand(C(Card.Rank.Six, Card.Suit.Spades), C(Card.Rank.Two, Card.Suit.Hearts),
                C(Card.Rank.Three, Card.Suit.Clubs), C(Card.Rank.Four, Card.Suit.Diamonds), C(Card.Rank.Five, Card.Suit.Spades),
                C(Card.Rank.King, Card.Suit.Hearts), C(Card.Rank.Nine, Card.Suit.Clubs));
            Assert.Equal(BestHandCalculator.BestHandType.Straight, wheel.handType);
            // The ace is listed last, at index 4, as the lowest card of 5-4-3-2-A.
            Assert.Equal(Card.Rank.Ace, wheel.cards[4].rank);
            // CompareTo is positive when the calling hand is the stronger.
            Assert.True(sixHigh.CompareTo(wheel) > 0);
            // Chains the type order royal flush over straight flush over full house over straight
            // across the hands built above.
            Assert.True(royal.CompareTo(straightFlush) > 0 && straightFlush.CompareTo(fullHouse) > 0 && fullHouse.CompareTo(sixHigh) > 0);
        }

        [Fact]
        public void MarksTheTopPairAndTheCardsOfTheHand()
        {
            List<HandStrengthMeterCard> cards = new List<HandStrengthMeterCard>
            {
                new HandStrengthMeterCard(Card.Suit.Spades, Card.Rank.Ace),
                new HandStrengthMeterCard(Card.Suit.Hearts, Card.Rank.Seven),
                new HandStrengthMeterCard(Card.Suit.Clubs, Card.Rank.Ace),
                new HandStrengthMeterCard(Card.Suit.Diamonds, Card.Rank.Nine),
                new HandStrengthMeterCard(Card.Suit.Spades, Card.Rank.Three),
                new HandStrengthMeterCard(Card.Suit.Hearts, Card.Rank.Two)
            };
            // Six cards here, not seven; after the call each card in the list reports through
            // IsUsedInBestHand whether the best hand took it.
            BestHandResult result = new BestHandCalculator().CalculateBestHandForCards(cards);
            // Aces are the highest rank among these cards, which makes the pair TopPair.
            Assert.Equal(BestHandCalculator.BestHandType.TopPair, result.GetBestHandType());
            Assert.Equal(Card.Rank.Ace, result.GetCardsInBestHand()[0].rank);
            // The pair, then the kickers nine, seven, three; the deuce is not used.
            Assert.True(cards[0].IsUsedInBestHand() && cards[3].IsUsedInBestHand() && cards[4].IsUsedInBestHand());
            Assert.False(cards[5].IsUsedInBestHand());

            // A pair that another card outranks is a plain pair.
            List<HandStrengthMeterCard> lowPair = new List<HandStrengthMeterCard>
            {
                new HandStrengthMeterCard(Card.Suit.Spades, Card.Rank.Seven),
                new HandStrengthMeterCard(Card.Suit.Hearts, Card.Rank.Seven),
                new HandStrengthMeterCard(Card.Suit.Clubs, Card.Rank.Ace),
                new HandStrengthMeterCard(Card.Suit.Diamonds, Card.Rank.Nine),
                new HandStrengthMeterCard(Card.Suit.Spades, Card.Rank.Three)
            };
            // Sevens next to an ace give Pair, the contrast to TopPair above.
            Assert.Equal(BestHandCalculator.BestHandType.Pair, new BestHandCalculator().CalculateBestHandForCards(lowPair).GetBestHandType());
        }

        [Fact]
        public void SplitsTiesAndLetsTheKickerDecide()
        {
            // Ace, eight, six, four, deuce in mixed suits: no flush or straight can form, so the
            // hole cards decide.
            SmartfoxCard[] board = { C(Card.Rank.Ace, Card.Suit.Hearts), C(Card.Rank.Eight, Card.Suit.Clubs),
                C(Card.Rank.Six, Card.Suit.Diamonds), C(Card.Rank.Four, Card.Suit.Spades), C(Card.Rank.Two, Card.Suit.Hearts) };

            // Each hand holds a second ace for a pair of aces; the other hole card, king or queen,
            // is the first kicker.
            List<SmartfoxCard> kingKicker = new List<SmartfoxCard> { C(Card.Rank.Ace, Card.Suit.Spades), C(Card.Rank.King, Card.Suit.Clubs) };
            List<SmartfoxCard> queenKicker = new List<SmartfoxCard> { C(Card.Rank.Ace, Card.Suit.Diamonds), C(Card.Rank.Queen, Card.Suit.Clubs) };
            // Hole cards go first and the board after; GetRange(0, 2) below relies on this order
            // to take the hole cards back out.
            kingKicker.AddRange(board);
            queenKicker.AddRange(board);
            PokerHand withKing = new PokerHand(kingKicker);
            PokerHand withQueen = new PokerHand(queenKicker);
            Assert.True(withKing.CompareTo(withQueen) > 0);
            // GetDecidingKicker returns the caller's card that broke the tie.
            Assert.Equal(Card.Rank.King, withKing.GetDecidingKicker(withQueen).rank);

            // Same ranks in other suits split the pot, with no kicker to show.
            List<SmartfoxCard> sameHand = new List<SmartfoxCard> { C(Card.Rank.Ace, Card.Suit.Clubs), C(Card.Rank.King, Card.Suit.Diamonds) };
            sameHand.AddRange(board);
            Assert.Equal(0, withKing.CompareTo(new PokerHand(sameHand)));
            // When the hands tie, there is no deciding card and it returns null.
            Assert.Null(withKing.GetDecidingKicker(new PokerHand(sameHand)));

            // A winner that beat the user's hand on the kicker shows it and names it in the banners.
            PokerWinner winner = new PokerWinner(3, 2400, 1200, kingKicker.GetRange(0, 2), board, new List<PokerHand> { withQueen }, true);
            // The user's hand passed in, withQueen, lost only on the kicker, so the winner shows
            // the king and picks the lost-on-kicker banner key.
            Assert.True(winner.showKicker);
            Assert.Equal(Card.Rank.King, winner.kickerCard.rank);
            Assert.Equal(PokerWinner.LostOnKickerBannerKey, winner.waitBannerTextLocKey);
            Assert.Equal(2, winner.significantCards.Count);

            // Two pair beats the better single pair whatever the kickers.
            List<SmartfoxCard> twoPair = new List<SmartfoxCard> { C(Card.Rank.Eight, Card.Suit.Hearts), C(Card.Rank.Six, Card.Suit.Clubs) };
            twoPair.AddRange(board);
            // The eight and six in the hole pair the board's eight and six, beating aces with a
            // king kicker.
            Assert.True(new PokerHand(twoPair).CompareTo(withKing) > 0);
        }
    }
}
