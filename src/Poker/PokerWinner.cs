using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.HandStrengthMeter;

namespace Wellezo.Poker
{
    /// <summary>
    /// One winner of a showdown as the table shows it: the seat, its stack after the payout, the
    /// best five cards it won with, the cards that make that hand and, when a kicker settled the
    /// pot, that kicker. The banner keys name the hand type for the winner's chiclet and, for a
    /// user who lost to this winner on a kicker, the user's own chiclet.
    /// </summary>
    public class PokerWinner
    {
        public const string WinnerBannerKeyPrefix = "handclarity.winner.";
        public const string HandDescriptionKeyPrefix = "handclarity.hand.";
        public const string LostOnKickerBannerKey = "handclarity.wait.kicker";

        private List<SmartfoxCard> internalSignificantCards;

        public int seatNumber { get; private set; }

        public long newTableStack { get; private set; }

        public long chipsWon { get; private set; }

        public PokerHand pokerHand { get; private set; }

        /// <summary>
        /// The best five cards, in order of weight.
        /// </summary>
        public List<SmartfoxCard> handCards { get; private set; }

        /// <summary>
        /// A fresh list on every read, so a caller may add to it (TableCardsScript adds the kicker).
        /// </summary>
        public List<SmartfoxCard> significantCards
        {
            get { return new List<SmartfoxCard>(internalSignificantCards); }
        }

        /// <summary>
        /// The kicker that beat the best losing hand of the same type and making cards, null when
        /// no kicker decided the pot.
        /// </summary>
        public SmartfoxCard kickerCard { get; private set; }

        public bool showKicker
        {
            get { return kickerCard != null; }
        }

        public string winnerBannerTextLocKey { get; private set; }

        /// <summary>
        /// Set only when the user was in the showdown, is not this winner, and lost to it on a
        /// kicker; null otherwise.
        /// </summary>
        public string waitBannerTextLocKey { get; private set; }

        /// <param name="holeCards">The winner's two hole cards.</param>
        /// <param name="communityCards">The board at showdown.</param>
        /// <param name="losingHands">Hands of the other players shown down for this pot.</param>
        /// <param name="userLostOnKicker">Whether the user's own shown-down hand lost to this one on a kicker.</param>
        public PokerWinner(int seatNumber, long newTableStack, long chipsWon, IList<SmartfoxCard> holeCards, IList<SmartfoxCard> communityCards, IList<PokerHand> losingHands, bool userLostOnKicker)
        {
            this.seatNumber = seatNumber;
            this.newTableStack = newTableStack;
            this.chipsWon = chipsWon;

            List<SmartfoxCard> allCards = new List<SmartfoxCard>();
            if (holeCards != null)
            {
                allCards.AddRange(holeCards);
            }
            if (communityCards != null)
            {
                allCards.AddRange(communityCards);
            }

            pokerHand = new PokerHand(allCards);
            handCards = pokerHand.cards;
            internalSignificantCards = pokerHand.significantCards;

            // The closest losing hand decides whether a kicker settled the pot.
            PokerHand closestLoser = null;
            if (losingHands != null)
            {
                foreach (PokerHand losingHand in losingHands)
                {
                    if (losingHand != null && pokerHand.CompareTo(losingHand) > 0 && (closestLoser == null || losingHand.CompareTo(closestLoser) > 0))
                    {
                        closestLoser = losingHand;
                    }
                }
            }
            kickerCard = pokerHand.GetDecidingKicker(closestLoser);

            winnerBannerTextLocKey = WinnerBannerKeyPrefix + pokerHand.handType;
            waitBannerTextLocKey = userLostOnKicker ? LostOnKickerBannerKey : null;
        }

        /// <summary>
        /// The localized name of the winning hand, for the win banners.
        /// </summary>
        public string GetLocalHandDescription()
        {
            return (HandDescriptionKeyPrefix + pokerHand.handType).ZLocalize();
        }
    }
}
