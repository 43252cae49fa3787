/*
 * Handles the server packets of a hand in progress: each handler casts the packet, applies it to
 * the table model, then fires the events the UI needs in a fixed order. Bets refresh the pot and
 * turn; board cards also mark the pots as collected. DefaultWinner and WinnersResponse apply the
 * result, raise the hand result, request WinState, and then fire the event for the win display.
 * Each handler returns false for a packet of another type and true once it is applied.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility.Notifications;
using Wellezo.Poker.Features.HandClarity;
using Wellezo.Poker.Player;
using WinnersResponse = Wellezo.Casino.Platform.SmartFox.Packets.Response.Winners.WinnersResponse;
using Winner = Wellezo.Casino.Platform.SmartFox.Packets.Response.Winners.Winner;

namespace Wellezo.Poker.Table.State
{
    /// <summary>
    /// The table between setup and a showdown: hands are dealt and bet here. Each packet is
    /// applied to the model and followed by the events the table UI redraws on. A pot won by
    /// default or at a showdown moves the table to WinState.
    /// </summary>
    public class PlayingState : TableState
    {
        public const string StateName = "PlayingState";

        public PlayingState(TableStateMachine tableStateMachine)
            : base(tableStateMachine)
        {
            // Handlers are registered once here; the SetResponseHandler calls that follow bind
            // each hand packet to its handler.
            AddCommonHandlers();
            SetResponseHandler(DealHoleCards.Command, OnDealHoleCards);
            SetResponseHandler(Flop.Command, OnFlop);
            SetResponseHandler(Street.Command, OnStreet);
            SetResponseHandler(River.Command, OnRiver);
            SetResponseHandler(Call.Command, OnCall);
            SetResponseHandler(Bet.Command, OnBet);
            SetResponseHandler(AllIn.Command, OnAllIn);
            SetResponseHandler(Fold.Command, OnFold);
            SetResponseHandler(CallOption.Command, OnCallOption);
            SetResponseHandler(DefaultWinner.Command, OnDefaultWinner);
            SetResponseHandler(WinnersResponse.Command, OnWinners);
            SetResponseHandler(Clear.Command, OnClear);
        }

        public override string name
        {
            get { return StateName; }
        }

        private bool OnDealHoleCards(string command, ISmartFoxPacket packet)
        {
            DealHoleCards deal = packet as DealHoleCards;
            if (deal == null)
            {
                return false;
            }

            // The hand is started in the model before any event, so listeners read the new dealer
            // seats, hole cards and hand number.
            table.StartHand(deal.seatsDealt, deal.smallBlindSeatNumber, deal.seatNumber, deal.holeCards);
            RaiseNewHandStarted(table.handNumber);

            Fire(FSMEvents.OnNewHand, SeatNumberKey, table.smallBlindSeat);
            // A dealt user gets HoleCardsDealt, while a seated user who was not dealt is reported
            // as sat out. A spectator gets neither.
            if (table.wasUserDealtInHand)
            {
                Fire(FSMEvents.HoleCardsDealt, UserSeatKey, table.userSeat);
            }
            else if (table.isUserSeated)
            {
                Fire(FSMEvents.UserSatOut, SeatNumberKey, table.userSeat);
            }
            Fire(FSMEvents.NewHandDealt, SeatNumberKey, table.smallBlindSeat);
            FirePotUpdated();
            FireTurnChanged();
            return true;
        }

        private bool OnFlop(string command, ISmartFoxPacket packet)
        {
            Flop flop = packet as Flop;
            if (flop == null)
            {
                return false;
            }
            return DealCommunityCards(flop.cards, FSMEvents.OnFlop);
        }

        private bool OnStreet(string command, ISmartFoxPacket packet)
        {
            Street street = packet as Street;
            if (street == null)
            {
                return false;
            }
            // The single turn card is wrapped in an array so it shares the flop path; the river
            // below does the same.
            return DealCommunityCards(new SmartfoxCard[] { street.card }, FSMEvents.OnStreet);
        }

        private bool OnRiver(string command, ISmartFoxPacket packet)
        {
            River river = packet as River;
            if (river == null)
            {
                return false;
            }
            return DealCommunityCards(new SmartfoxCard[] { river.card }, FSMEvents.OnRiver);
        }

        private bool DealCommunityCards(IEnumerable<SmartfoxCard> cards, string eventName)
        {
            table.DealCommunityCards(cards);
            Fire(eventName);
            // Every board deal also reports the pots as collected, before the pot update.
            Fire(FSMEvents.OnPotsCollected);
            FirePotUpdated();
            FireTurnChanged();
            return true;
        }

        private bool OnCall(string command, ISmartFoxPacket packet)
        {
            Call call = packet as Call;
            if (call == null)
            {
                return false;
            }
            table.ApplyCall(call.seatNumber, call.betAmount, call.callingPlayerChipTotal);
            FireBetAction();
            return true;
        }

        private bool OnBet(string command, ISmartFoxPacket packet)
        {
            Bet bet = packet as Bet;
            if (bet == null)
            {
                return false;
            }
            table.ApplyRaise(bet.seatNumber, bet.betAmount, bet.chipTotal);
            FireBetAction();
            return true;
        }

        private bool OnAllIn(string command, ISmartFoxPacket packet)
        {
            AllIn allIn = packet as AllIn;
            if (allIn == null)
            {
                return false;
            }
            table.ApplyAllIn(allIn.seatNumber, allIn.betAmount, allIn.remainingChips);
            FireBetAction();
            return true;
        }

        private bool OnFold(string command, ISmartFoxPacket packet)
        {
            Fold fold = packet as Fold;
            if (fold == null)
            {
                return false;
            }
            // Whether the fold is the user's is read before ApplyFold, and it chooses between
            // UserFold and OnFold.
            bool isUser = fold.seatNumber == table.userSeat;
            table.ApplyFold(fold.seatNumber);
            Fire(isUser ? FSMEvents.UserFold : FSMEvents.OnFold, SeatNumberKey, fold.seatNumber);
            FireTurnChanged();
            return true;
        }

        private void FireBetAction()
        {
            FirePotUpdated();
            FireTurnChanged();
        }

        /// <summary>
        /// It is the user's turn; the server names what the user must call.
        /// </summary>
        private bool OnCallOption(string command, ISmartFoxPacket packet)
        {
            CallOption option = packet as CallOption;
            if (option == null)
            {
                return false;
            }
            // Records the amount the user must call before the turn event is fired.
            table.ApplyUserTurn(option.chipsToCall);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(MarkTurnSeatKey, table.userSeat);
            // The turn timeout is passed as a double.
            data.Add(TurnTimeoutKey, (double)table.turnTimeout);
            Fire(FSMEvents.ManualUserTurn, data);
            FireTurnChanged();
            return true;
        }

        private bool OnDefaultWinner(string command, ISmartFoxPacket packet)
        {
            DefaultWinner defaultWinner = packet as DefaultWinner;
            if (defaultWinner == null)
            {
                return false;
            }

            // The pot is read before ApplyDefaultWinner, so the event carries the total as it
            // stood before the win was applied.
            long potTotal = table.potTotal;
            PlayerData winner = table.ApplyDefaultWinner(defaultWinner.seat, defaultWinner.winnerTableStack, defaultWinner.potsWon);
            RaisePlayerWonByDefault(defaultWinner.seat, defaultWinner.winnerTableStack, defaultWinner.potsWon);

            // WinState is requested before DefaultWinnerShown is fired.
            tableStateMachine.RequestState(new WinState(tableStateMachine));

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(DefaultWinnerKey, new DefaultWinnerData(winner, defaultWinner.potsWon));
            data.Add(PotTotalKey, potTotal);
            data.Add(SeatNumberKey, defaultWinner.seat);
            Fire(FSMEvents.DefaultWinnerShown, data);
            return true;
        }

        /// <summary>
        /// A showdown: the shown hands are revealed, each winner's best hand is worked out from its
        /// hole cards and the board, and the table moves to WinState.
        /// </summary>
        private bool OnWinners(string command, ISmartFoxPacket packet)
        {
            WinnersResponse response = packet as WinnersResponse;
            // A response with no winners is refused, and nothing is applied.
            if (response == null || response.winners.Count == 0)
            {
                return false;
            }

            // Pot and board are read before ApplyWinners, so hands and the event use the table as
            // it was at showdown.
            long potTotal = table.potTotal;
            List<SmartfoxCard> board = table.GetCommunityCards();
            Dictionary<int, SmartfoxCard[]> shown = new Dictionary<int, SmartfoxCard[]>();
            Dictionary<int, PokerHand> losingHands = new Dictionary<int, PokerHand>();
            foreach (Winner hand in response.shownHands)
            {
                shown[hand.seatNumber] = hand.holeCards.ToArray();
                // A shown hand that won nothing counts as a losing hand, built from its hole cards
                // plus the board.
                if (hand.chipsWon <= 0)
                {
                    List<SmartfoxCard> cards = new List<SmartfoxCard>(hand.holeCards);
                    cards.AddRange(board);
                    losingHands[hand.seatNumber] = new PokerHand(cards);
                }
            }

            List<PokerWinner> winners = new List<PokerWinner>();
            PokerHand userHand;
            // True only when the user's seat is among the shown losing hands.
            bool userShownAndLost = losingHands.TryGetValue(table.userSeat, out userHand);
            foreach (Winner hand in response.winners)
            {
                List<SmartfoxCard> cards = new List<SmartfoxCard>(hand.holeCards);
                cards.AddRange(board);
                // The user lost on a kicker when this winner's hand has a deciding kicker against
                // the user's hand. It is always false when the user showed nothing or won.
                bool userLostOnKicker = userShownAndLost && new PokerHand(cards).GetDecidingKicker(userHand) != null;
                // Every winner gets its own copy of the full list of losing hands.
                winners.Add(new PokerWinner(hand.seatNumber, hand.winnerTableStack, hand.chipsWon, hand.holeCards, board, new List<PokerHand>(losingHands.Values), userLostOnKicker));
            }

            table.ApplyWinners(winners, shown);
            RaiseHandWon(winners);

            // Same order as a default win: the state change is requested, then WinnersShown is
            // fired.
            tableStateMachine.RequestState(new WinState(tableStateMachine));

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(WinnersKey, response.winners);
            data.Add(PotTotalKey, potTotal);
            Fire(FSMEvents.WinnersShown, data);
            return true;
        }

        /// <summary>
        /// The table is cleared for the next hand. A user left without chips has busted out.
        /// </summary>
        protected bool OnClear(string command, ISmartFoxPacket packet)
        {
            // The model is cleared before ClearTable, so listeners see an empty hand.
            table.ClearHand();
            Fire(FSMEvents.ClearTable);
            PlayerData user = table.UserPlayer;
            // A stack of zero or less after the clear fires UserBustOut with the user's seat. A
            // spectator, with no user player, never triggers it.
            if (user != null && user.tableStack <= 0)
            {
                Fire(FSMEvents.UserBustOut, SeatNumberKey, user.seatNumber);
            }
            return true;
        }
    }
}
