// Stands in for a table of the SmartFox game server: seats players (sitJoined, stoodUp), tells
// joiners the table (tableState), and deals plain Texas hold'em hands so that the client's table
// packets come in the order it handles them: dealHoles, callOption to the player to act,
// call/bet/allin/fold, flop, street, river, defaultWinner or winners, clear. A lone player gets a
// house player to play against, who checks and calls. Tournament blinds rise (bC); a test can stack
// the next deck and buy table gifts (boughtGift2). A tournament ends when one seat holds all the
// chips (tournamentOver to each player as they go out and to the winner; at the competition event's
// tables, which say so in tableState, after the player's event mastery). Not a poker server: no
// side pots (an all-in player plays for the whole pot).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer.Sfx
{
    public class Card
    {
        public int rank;
        public int suit;

        public SfxData ToData()
        {
            return new SfxData().Add("r", rank).Add("s", suit);
        }
    }

    public class TableGame
    {
        public const int HouseThinkMilliseconds = 800;
        public const int NextHandMilliseconds = 3000;
        public const int StreetMilliseconds = 600;

        /// <summary>
        /// The chips every player of a tournament table starts with (GameState.tournamentStack).
        /// </summary>
        public static long TournamentStack
        {
            get { return GameState.instance.tournamentStack; }
        }

        /// <summary>
        /// At a tournament table the blinds double every this many hands (bC to the room).
        /// </summary>
        public const int HandsPerBlindLevel = 5;

        /// <summary>
        /// The experience every player dealt into a hand earns when it ends (xpEarned to the
        /// player, before the table clears).
        /// </summary>
        public const int XpPerHand = 10;

        private readonly Room room;
        private readonly Dictionary<int, Card[]> holeCards = new Dictionary<int, Card[]>();
        private readonly Dictionary<int, long> roundBets = new Dictionary<int, long>();
        private readonly HashSet<int> inHand = new HashSet<int>();
        private readonly HashSet<int> actedThisRound = new HashSet<int>();
        private readonly List<Card> community = new List<Card>();
        private List<Card> deck = new List<Card>();
        private long pot;
        private long currentBet;
        private int dealerSeat = -1;
        private int smallBlindSeat = -1;
        private int seatToAct = -1;
        private long handNumber;
        private int turnToken;
        private bool handStartScheduled;
        private List<Card> stackedCards;
        private int tournamentEntrants;

        public TableGame(Room room)
        {
            this.room = room;
        }

        public bool isHandInProgress { get; private set; }

        private static SfxServer server
        {
            get { return SfxServer.instance; }
        }

        public Seat SeatOf(string zid)
        {
            return room.seats.FirstOrDefault(s => s.zid == zid);
        }

        private IEnumerable<SfxClient> Members
        {
            get { return server == null ? Enumerable.Empty<SfxClient>() : server.ClientsInRoom(room.id); }
        }

        private void Broadcast(string message)
        {
            foreach (SfxClient member in Members)
            {
                member.Send(message);
            }
        }

        #region Joining and seats

        /// <summary>
        /// A client came into the room: it gets the table as it is.
        /// </summary>
        public void Joined(SfxClient client)
        {
            client.Send(SfxMessages.XtString("tableState", room.id, TableStateData(client)));
            if ((room.tableType == "mtt" || room.tableType == "jump") && client.player != null && SeatOf(client.player.zid) == null)
            {
                // A multi-table tournament and a Jump table seat their players themselves.
                Sit(client, -1, 0);
                if (room.tableType == "mtt")
                {
                    server.SendMttState(client, room);
                }
            }
        }

        public void Left(SfxClient client)
        {
            if (client.player == null)
            {
                return;
            }
            Seat seat = SeatOf(client.player.zid);
            if (seat != null)
            {
                if (inHand.Contains(seat.number))
                {
                    Fold(seat.number);
                }
                StandUp(seat);
            }
        }

        /// <summary>
        /// A dropped connection keeps its seat (the login answer offers the rejoin); its turns time
        /// out and fold.
        /// </summary>
        public void Disconnected(SfxClient client)
        {
        }

        public void Handle(SfxClient client, string command, SfxData p)
        {
            Seat seat = SeatOf(client.player.zid);
            switch (command)
            {
                case "sit":
                    Sit(client, (int)p.GetLong("sit", -1), p.GetLong("buyIn"));
                    break;
                case "standUp":
                    if (seat != null)
                    {
                        if (inHand.Contains(seat.number))
                        {
                            Fold(seat.number);
                        }
                        StandUp(seat);
                    }
                    break;
                case "tipTheDealer":
                    if (seat != null)
                    {
                        long tip = Math.Min(seat.stack, Math.Max(0, p.GetLong("amount", room.smallBlind)));
                        seat.stack -= tip;
                        Broadcast(SfxMessages.XtString("dealerTipped", room.id, seat.number, tip));
                    }
                    break;
                default:
                    if (seat == null || seat.number != seatToAct || !isHandInProgress)
                    {
                        ServerLog.Line("sfx", "{0}: {1} out of turn at room {2}", client.name, command, room.id);
                        return;
                    }
                    Act(seat.number, command, p.GetLong("amount"));
                    break;
            }
        }

        /// <summary>
        /// Seats the player at the seat asked for, or the first free one (-1 or a taken seat). The
        /// buy-in comes off the player's chips; a tournament table takes its entry fee. Refusals
        /// are buyinError with the chips the player has.
        /// </summary>
        private void Sit(SfxClient client, int wanted, long buyIn)
        {
            Player player = client.player;
            if (SeatOf(player.zid) != null)
            {
                return;
            }
            if (room.entryFee > 0)
            {
                buyIn = room.entryFee;
            }
            else if (buyIn <= 0)
            {
                buyIn = Math.Min(player.chips, room.maxBuyIn);
            }
            if (buyIn > player.chips || buyIn < Math.Min(room.minBuyIn, room.maxBuyIn) && room.entryFee == 0 || buyIn > room.maxBuyIn)
            {
                client.Send(SfxMessages.XtString("buyinError", room.id, player.chips));
                return;
            }
            Seat seat = wanted >= 0 && wanted < room.seats.Length && room.seats[wanted].isEmpty
                ? room.seats[wanted]
                : room.seats.FirstOrDefault(s => s.isEmpty);
            if (seat == null)
            {
                client.Send(SfxMessages.XtString("buyinError", room.id, player.chips));
                return;
            }

            player.chips -= buyIn;
            seat.zid = player.zid;
            seat.name = player.fullName;
            seat.stack = room.entryFee > 0 ? TournamentStack : buyIn;
            seat.isHouse = false;
            tournamentEntrants++;
            Broadcast(SitJoinedMessage(seat, client.userId, player));
            server.SendPoints(player);

            if (room.seats.Count(s => !s.isEmpty) < 2)
            {
                SeatHousePlayer();
            }
            ScheduleHand();
        }

        private void SeatHousePlayer()
        {
            Seat free = room.seats.FirstOrDefault(s => s.isEmpty);
            if (free == null)
            {
                return;
            }
            // An account of its own, so that its seat shows a profile as any player's does.
            Player house = GameState.instance.CreatePlayer(Player.SnidGuest, "House " + (free.number + 1).ToString(CultureInfo.InvariantCulture));
            free.zid = house.zid;
            free.name = house.fullName;
            free.stack = room.entryFee > 0 ? TournamentStack : Math.Max(room.minBuyIn, room.maxBuyIn / 2);
            free.isHouse = true;
            tournamentEntrants++;
            Broadcast(SitJoinedMessage(free, 0, null));
        }

        /// <summary>The picture of the seat's player (house players have accounts too), from the image folder.</summary>
        private static string PictureOf(Seat seat)
        {
            Player account = GameState.instance.FindPlayer(seat.zid);
            return account == null ? string.Empty : account.pictureUrl;
        }

        private string SitJoinedMessage(Seat seat, int chatId, Player player)
        {
            string picture = PictureOf(seat);
            SfxData data = new SfxData()
                .Add("seat", seat.number)
                .Add("zid", seat.zid)
                .Add("name", seat.name)
                .Add("pic", picture)
                .Add("picBig", picture)
                .Add("chatId", chatId)
                .Add("buyin", seat.stack)
                .Add("chips", player == null ? 0 : player.chips)
                .Add("snid", player == null ? 0 : player.snid)
                .Add("level", player == null ? 1 : player.level)
                .Add("xp", player == null ? 0 : player.xp);
            return SfxMessages.XtString("sitJoined", room.id, data);
        }

        /// <summary>
        /// The seat empties and its stack goes back to the player's chips. When only house players
        /// are left they stand up too.
        /// </summary>
        private void StandUp(Seat seat)
        {
            Player player = GameState.instance.FindPlayer(seat.zid);
            if (player != null)
            {
                player.chips += seat.stack;
                server.SendPoints(player);
            }
            int number = seat.number;
            seat.zid = null;
            seat.name = null;
            seat.stack = 0;
            seat.isHouse = false;
            inHand.Remove(number);
            Broadcast(SfxMessages.XtString("stoodUp", room.id, number));

            if (room.seats.All(s => s.isEmpty || s.isHouse))
            {
                foreach (Seat house in room.seats.Where(s => s.isHouse).ToList())
                {
                    StandUp(house);
                }
                isHandInProgress = false;
                turnToken++;
            }
        }

        /// <summary>
        /// New blinds for the table (the small blind half the big one), pushed to the room as bC;
        /// they take effect at the next hand. At a multi-table tournament each player also gets the
        /// tournament's state again, whose next blinds follow the new ones.
        /// </summary>
        public void RaiseBlinds(long newBigBlind)
        {
            lock (GameState.instance.sync)
            {
                room.bigBlind = newBigBlind;
                room.smallBlind = Math.Max(1, newBigBlind / 2);
                Broadcast(SfxMessages.XtString("bC", room.id, newBigBlind));
                if (room.tableType == "mtt")
                {
                    foreach (SfxClient member in Members)
                    {
                        server.SendMttStateUpdate(member, room);
                    }
                }
            }
        }

        /// <summary>
        /// A table gift bought by the player at one seat (a player or the house) for the one at
        /// another (or itself): the price comes off a player's chips, the receiver owns the gift,
        /// and the room gets boughtGift2. The game's gift shop sends no purchase request, so a
        /// test calls this.
        /// </summary>
        public bool BuyGift(int fromSeat, int toSeat, int giftId)
        {
            lock (GameState.instance.sync)
            {
                Web.TableGift gift = Web.AjaxService.TableGifts.FirstOrDefault(g => g.id == giftId);
                Player buyer = GameState.instance.FindPlayer(room.seats[fromSeat].zid);
                if (gift == null || buyer == null && !room.seats[fromSeat].isHouse || room.seats[toSeat].isEmpty || buyer != null && buyer.chips < gift.price)
                {
                    return false;
                }
                if (buyer != null)
                {
                    buyer.chips -= gift.price;
                }
                Player receiver = GameState.instance.FindPlayer(room.seats[toSeat].zid);
                if (receiver != null && !receiver.ownedGifts.Contains(giftId))
                {
                    receiver.ownedGifts.Add(giftId);
                }
                Broadcast(SfxMessages.XtString("boughtGift2", room.id, new SfxData()
                    .Add("giftId", giftId)
                    .Add("fromChips", buyer == null ? 0 : buyer.chips)
                    .Add("toSit", toSeat)
                    .Add("fromSit", fromSeat)));
                if (buyer != null)
                {
                    server.SendPoints(buyer);
                }
                return true;
            }
        }

        /// <summary>
        /// For tests, which can't fix the shuffle: the next hand deals these cards first, in
        /// order: two to each seat dealt in (by seat number), then the flop, turn and river. The
        /// rest of the deck is shuffled as usual.
        /// </summary>
        public void StackNextDeck(params Card[] cards)
        {
            lock (GameState.instance.sync)
            {
                stackedCards = cards.ToList();
            }
        }

        #endregion

        #region Table state

        /// <summary>
        /// tableState as TableResponse reads it (JSON in the first data piece): players with
        /// seat, zid, name, stack, bankroll, bet, inHand; dealer, action, hand, sb, bb, call,
        /// minRaise, maxRaise, timeout, the board, the seats dealt in and the pots. The viewer's
        /// own hole cards are in holes.
        /// </summary>
        private SfxData TableStateData(SfxClient viewer)
        {
            List<object> players = new List<object>();
            foreach (Seat seat in room.seats.Where(s => !s.isEmpty))
            {
                Player player = GameState.instance.FindPlayer(seat.zid);
                string picture = player == null ? string.Empty : player.pictureUrl;
                long bet;
                roundBets.TryGetValue(seat.number, out bet);
                players.Add(new SfxData()
                    .Add("seat", seat.number)
                    .Add("zid", seat.zid)
                    .Add("name", seat.name)
                    .Add("pic", picture)
                    .Add("picBig", picture)
                    .Add("stack", seat.stack)
                    .Add("bankroll", player == null ? 0 : player.chips)
                    .Add("bet", bet)
                    .Add("inHand", inHand.Contains(seat.number))
                    .Add("snid", player == null ? 0 : player.snid)
                    .Add("level", player == null ? 1 : player.level)
                    .Add("xp", player == null ? 0 : player.xp));
            }
            SfxData data = new SfxData()
                .Add("players", players)
                .Add("dealer", dealerSeat)
                .Add("action", isHandInProgress ? seatToAct : -1)
                .Add("hand", handNumber)
                .Add("sb", room.smallBlind)
                .Add("bb", room.bigBlind)
                .Add("call", currentBet)
                .Add("minRaise", currentBet + room.bigBlind)
                .Add("maxRaise", room.maxBuyIn)
                .Add("elapsed", 0)
                .Add("timeout", room.turnTimeoutSeconds)
                .Add("community", community.Select(c => (object)c.ToData()).ToList())
                .Add("dealt", isHandInProgress ? holeCards.Keys.Select(k => (object)(long)k).ToList() : new List<object>())
                .Add("pots", pot > 0 ? new List<object> { pot } : new List<object>());
            if (Web.AjaxService.IsCompetitionEventTable(room))
            {
                // The table is played for the week's event (the sub-game its outro looks up).
                data.Add("subGame", new SfxData().Add("mode", "CompetitionEvents").Add("id", Web.AjaxService.CompetitionEventId.ToString()));
            }
            Seat viewerSeat = viewer.player == null ? null : SeatOf(viewer.player.zid);
            Card[] cards;
            if (viewerSeat != null && isHandInProgress && holeCards.TryGetValue(viewerSeat.number, out cards))
            {
                data.Add("holes", cards.Select(c => (object)c.ToData()).ToList());
            }
            return data;
        }

        #endregion

        #region Hands

        private void ScheduleHand()
        {
            if (isHandInProgress || handStartScheduled)
            {
                return;
            }
            handStartScheduled = true;
            server.After(NextHandMilliseconds, () =>
            {
                handStartScheduled = false;
                StartHand();
            });
        }

        private List<int> SeatsWithChips()
        {
            return room.seats.Where(s => !s.isEmpty && s.stack > 0).Select(s => s.number).ToList();
        }

        private void StartHand()
        {
            if (isHandInProgress)
            {
                return;
            }
            if (room.seats.Where(s => !s.isEmpty).All(s => s.isHouse))
            {
                return;
            }
            foreach (Seat broke in room.seats.Where(s => !s.isEmpty && s.stack <= 0 && s.isHouse).ToList())
            {
                StandUp(broke);
            }
            List<int> seats = SeatsWithChips();
            if (seats.Count < 2)
            {
                SeatHousePlayer();
                seats = SeatsWithChips();
                if (seats.Count < 2)
                {
                    return;
                }
            }

            if (room.entryFee > 0 && handNumber > 0 && handNumber % HandsPerBlindLevel == 0)
            {
                RaiseBlinds(room.bigBlind * 2);
            }
            isHandInProgress = true;
            handNumber++;
            holeCards.Clear();
            roundBets.Clear();
            inHand.Clear();
            actedThisRound.Clear();
            community.Clear();
            pot = 0;
            NewDeck();

            dealerSeat = NextOf(seats, dealerSeat);
            smallBlindSeat = seats.Count == 2 ? dealerSeat : NextOf(seats, dealerSeat);
            int bigBlindSeat = NextOf(seats, smallBlindSeat);
            foreach (int seat in seats)
            {
                inHand.Add(seat);
                holeCards[seat] = new Card[] { Draw(), Draw() };
            }
            PostBlind(smallBlindSeat, room.smallBlind);
            PostBlind(bigBlindSeat, room.bigBlind);
            currentBet = room.bigBlind;

            foreach (SfxClient member in Members)
            {
                Seat own = SeatOf(member.player.zid);
                Card[] cards = own != null && holeCards.ContainsKey(own.number) ? holeCards[own.number] : null;
                List<object> pieces = new List<object>
                {
                    own != null && cards != null ? own.number : -1,
                    cards != null ? cards[0].rank : 2, cards != null ? cards[0].suit : -1,
                    cards != null ? cards[1].rank : 2, cards != null ? cards[1].suit : -1,
                    smallBlindSeat
                };
                foreach (int seat in seats)
                {
                    pieces.Add(seat);
                }
                member.Send(SfxMessages.XtString("dealHoles", room.id, pieces.ToArray()));
            }

            Continue(bigBlindSeat);
        }

        private void PostBlind(int seat, long amount)
        {
            Seat s = room.seats[seat];
            long posted = Math.Min(amount, s.stack);
            s.stack -= posted;
            roundBets[seat] = posted;
        }

        private void NewDeck()
        {
            deck = new List<Card>();
            for (int suit = 0; suit < 4; suit++)
            {
                for (int rank = 2; rank <= 14; rank++)
                {
                    deck.Add(new Card { rank = rank, suit = suit });
                }
            }
            Random random = GameState.instance.random;
            for (int i = deck.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                Card swap = deck[i];
                deck[i] = deck[j];
                deck[j] = swap;
            }
            if (stackedCards != null)
            {
                deck.RemoveAll(c => stackedCards.Any(t => t.rank == c.rank && t.suit == c.suit));
                for (int i = stackedCards.Count - 1; i >= 0; i--)
                {
                    deck.Add(stackedCards[i]);
                }
                stackedCards = null;
            }
        }

        private Card Draw()
        {
            Card card = deck[deck.Count - 1];
            deck.RemoveAt(deck.Count - 1);
            return card;
        }

        private static int NextOf(List<int> seats, int after)
        {
            foreach (int seat in seats)
            {
                if (seat > after)
                {
                    return seat;
                }
            }
            return seats[0];
        }

        private List<int> ActiveSeats()
        {
            return inHand.Where(s => room.seats[s].stack > 0).OrderBy(s => s).ToList();
        }

        private long BetOf(int seat)
        {
            long bet;
            return roundBets.TryGetValue(seat, out bet) ? bet : 0;
        }

        /// <summary>
        /// The seat must act: a player gets callOption with what it must call and has the turn
        /// timeout to answer (then it checks or folds); a house player calls after a moment.
        /// </summary>
        private void GiveTurn(int seat)
        {
            seatToAct = seat;
            int token = ++turnToken;
            Seat s = room.seats[seat];
            long toCall = Math.Max(0, currentBet - BetOf(seat));
            if (s.isHouse)
            {
                server.After(HouseThinkMilliseconds, () =>
                {
                    if (token == turnToken)
                    {
                        Act(seat, "call", 0);
                    }
                });
                return;
            }
            Player player = GameState.instance.FindPlayer(s.zid);
            SfxClient client = player == null ? null : server.FindClient(player);
            if (client != null && client.roomId == room.id)
            {
                client.Send(SfxMessages.XtString("callOption", room.id, toCall));
            }
            server.After(room.turnTimeoutSeconds * 1000, () =>
            {
                if (token == turnToken && isHandInProgress)
                {
                    Act(seat, toCall == 0 ? "call" : "fold", 0);
                }
            });
        }

        /// <summary>
        /// call (or check), raise to amount for the round, or fold; then the next seat acts, or the
        /// round ends.
        /// </summary>
        private void Act(int seat, string command, long amount)
        {
            Seat s = room.seats[seat];
            actedThisRound.Add(seat);
            if (command == "fold")
            {
                Fold(seat);
                return;
            }

            long bet = BetOf(seat);
            long target = command == "raise" ? Math.Max(amount, currentBet + room.bigBlind) : currentBet;
            long add = Math.Min(target - bet, s.stack);
            if (add < 0)
            {
                add = 0;
            }
            s.stack -= add;
            roundBets[seat] = bet + add;
            string message;
            if (s.stack == 0 && add > 0)
            {
                message = SfxMessages.XtString("allin", room.id, seat, roundBets[seat], s.stack);
            }
            else if (roundBets[seat] > currentBet)
            {
                message = SfxMessages.XtString("bet", room.id, seat, roundBets[seat], s.stack);
            }
            else
            {
                message = SfxMessages.XtString("call", room.id, seat, roundBets[seat], s.stack);
            }
            if (roundBets[seat] > currentBet)
            {
                currentBet = roundBets[seat];
                actedThisRound.Clear();
                actedThisRound.Add(seat);
            }
            Broadcast(message);
            Continue(seat);
        }

        private void Fold(int seat)
        {
            inHand.Remove(seat);
            Broadcast(SfxMessages.XtString("fold", room.id, seat));
            if (inHand.Count == 1)
            {
                WinByDefault(inHand.First());
                return;
            }
            Continue(seat);
        }

        private void Continue(int lastSeat)
        {
            if (!isHandInProgress)
            {
                return;
            }
            List<int> active = ActiveSeats();
            bool roundDone = active.All(s => actedThisRound.Contains(s) && BetOf(s) == currentBet) || active.Count == 0
                || active.Count == 1 && BetOf(active[0]) >= currentBet;
            if (!roundDone)
            {
                List<int> order = inHand.OrderBy(s => s).ToList();
                int next = lastSeat;
                for (int i = 0; i < order.Count; i++)
                {
                    next = NextOf(order, next);
                    if (active.Contains(next) && (!actedThisRound.Contains(next) || BetOf(next) < currentBet))
                    {
                        GiveTurn(next);
                        return;
                    }
                }
            }
            EndRound();
        }

        /// <summary>
        /// Bets go to the pot and the next cards come: flop, street (turn), river; after the river
        /// the showdown. The first seat after the dealer acts at once; with one player or fewer
        /// able to bet the rest of the board is dealt, a card at a time.
        /// </summary>
        private void EndRound()
        {
            foreach (long bet in roundBets.Values)
            {
                pot += bet;
            }
            roundBets.Clear();
            actedThisRound.Clear();
            currentBet = 0;
            seatToAct = -1;
            turnToken++;

            if (community.Count == 0)
            {
                Card a = Draw(), b = Draw(), c = Draw();
                community.Add(a);
                community.Add(b);
                community.Add(c);
                Broadcast(SfxMessages.XtString("flop", room.id, a.rank, a.suit, b.rank, b.suit, c.rank, c.suit));
            }
            else if (community.Count < 5)
            {
                Card card = Draw();
                community.Add(card);
                Broadcast(SfxMessages.XtString(community.Count == 4 ? "street" : "river", room.id, card.rank, card.suit));
            }
            else
            {
                Showdown();
                return;
            }

            List<int> active = ActiveSeats();
            if (active.Count >= 2)
            {
                GiveTurn(NextOf(active, dealerSeat));
                return;
            }
            int token = turnToken;
            server.After(StreetMilliseconds, () =>
            {
                if (token == turnToken && isHandInProgress)
                {
                    EndRound();
                }
            });
        }

        private void WinByDefault(int seat)
        {
            foreach (long bet in roundBets.Values)
            {
                pot += bet;
            }
            roundBets.Clear();
            room.seats[seat].stack += pot;
            Broadcast(SfxMessages.XtString("defaultWinner", room.id, seat, room.seats[seat].stack, 0));
            FinishHand();
        }

        /// <summary>
        /// winners: seat, new stack, chips won and the two hole cards of every hand shown; the best
        /// hand (split on a tie) takes the pot.
        /// </summary>
        private void Showdown()
        {
            Dictionary<int, long> scores = new Dictionary<int, long>();
            foreach (int seat in inHand)
            {
                List<Card> cards = new List<Card>(holeCards[seat]);
                cards.AddRange(community);
                scores[seat] = HandRank.Best(cards);
            }
            long best = scores.Values.Max();
            List<int> winners = scores.Where(e => e.Value == best).Select(e => e.Key).OrderBy(s => s).ToList();
            long share = pot / winners.Count;
            long remainder = pot - share * winners.Count;
            List<object> pieces = new List<object>();
            foreach (int seat in inHand.OrderBy(s => s))
            {
                long won = 0;
                if (winners.Contains(seat))
                {
                    won = share + (seat == winners[0] ? remainder : 0);
                    room.seats[seat].stack += won;
                }
                Card[] cards = holeCards[seat];
                pieces.Add(seat);
                pieces.Add(room.seats[seat].stack);
                pieces.Add(won);
                pieces.Add(cards[0].rank);
                pieces.Add(cards[0].suit);
                pieces.Add(cards[1].rank);
                pieces.Add(cards[1].suit);
            }
            Broadcast(SfxMessages.XtString("winners", room.id, pieces.ToArray()));
            FinishHand();
        }

        private void FinishHand()
        {
            foreach (int seat in holeCards.Keys)
            {
                Player player = GameState.instance.FindPlayer(room.seats[seat].zid);
                SfxClient client = player == null ? null : server.FindClient(player);
                Web.AjaxService.HandPlayed(player, room);
                if (client != null)
                {
                    player.xp += XpPerHand;
                    client.Send(SfxMessages.XtString("xpEarned", room.id, new SfxData()
                        .Add("level", player.level)
                        .Add("reason", "hand")
                        .Add("xpDelta", XpPerHand)
                        .Add("xp", player.xp)
                        .Add("xpLevelEnd", SfxServer.XpForLevel(player.level + 1))));
                }
            }
            pot = 0;
            currentBet = 0;
            seatToAct = -1;
            turnToken++;
            isHandInProgress = false;
            int token = turnToken;
            server.After(NextHandMilliseconds / 2, () =>
            {
                if (token != turnToken)
                {
                    return;
                }
                Broadcast(SfxMessages.XtString("clear", room.id));
                if (room.entryFee > 0 && SettleTournament())
                {
                    return;
                }
                foreach (Seat seat in room.seats.Where(s => !s.isEmpty && !s.isHouse && s.stack <= 0).ToList())
                {
                    StandUp(seat);
                }
                ScheduleHand();
            });
        }

        /// <summary>
        /// At a tournament table each player who lost the last chips is out, in the place after
        /// the seats still holding chips (tournamentOver, nothing won). Once one seat holds all
        /// the chips the tournament is over: a player there wins it (place 1, the entry fees paid
        /// at the table) and everyone stands up. True when it is over.
        /// </summary>
        private bool SettleTournament()
        {
            List<Seat> holding = room.seats.Where(s => !s.isEmpty && s.stack > 0).ToList();
            foreach (Seat busted in room.seats.Where(s => !s.isEmpty && !s.isHouse && s.stack <= 0))
            {
                SendTournamentOver(busted, holding.Count + 1, 0, false);
            }
            if (holding.Count != 1)
            {
                return false;
            }
            if (!holding[0].isHouse)
            {
                bool leveledUp = Web.AjaxService.TournamentWon(GameState.instance.FindPlayer(holding[0].zid), room);
                SendTournamentOver(holding[0], 1, room.entryFee * tournamentEntrants, leveledUp);
            }
            tournamentEntrants = 0;
            foreach (Seat seat in room.seats.Where(s => !s.isEmpty && !s.isHouse).ToList())
            {
                seat.stack = 0;
                StandUp(seat);
            }
            return true;
        }

        /// <summary>
        /// At the competition event's tables the player first gets the event's mastery as it now
        /// stands (competitionEventsMasteryLevelUpdate: whether the level rose, in the piece other
        /// commands hold the room id in, then level, progress and the points of a level), which
        /// the event's outro shows.
        /// </summary>
        private void SendTournamentOver(Seat seat, int place, long prize, bool leveledUp)
        {
            Player player = GameState.instance.FindPlayer(seat.zid);
            if (player == null)
            {
                return;
            }
            player.chips += prize;
            SfxClient client = server.FindClient(player);
            if (client != null && client.roomId == room.id)
            {
                if (Web.AjaxService.IsCompetitionEventTable(room))
                {
                    long points = Web.AjaxService.CompetitionPointsOf(player);
                    long perLevel = Web.AjaxService.CompetitionPointsPerLevel;
                    client.Send(SfxMessages.XtString("competitionEventsMasteryLevelUpdate", leveledUp ? 1 : 0, points / perLevel, points % perLevel, perLevel));
                }
                client.Send(SfxMessages.XtString("tournamentOver", room.id, place, prize, 0));
            }
        }

        #endregion
    }

    /// <summary>
    /// The value of the best five of seven cards as one number: category first, then the ranks
    /// that decide within it.
    /// </summary>
    public static class HandRank
    {
        public static long Best(List<Card> cards)
        {
            long best = 0;
            int n = cards.Count;
            for (int a = 0; a < n; a++)
            for (int b = a + 1; b < n; b++)
            {
                List<Card> five = new List<Card>();
                for (int i = 0; i < n; i++)
                {
                    if (i != a && i != b)
                    {
                        five.Add(cards[i]);
                    }
                }
                if (n < 7)
                {
                    five = cards.Take(5).ToList();
                }
                best = Math.Max(best, Five(five));
            }
            return best;
        }

        private static long Five(List<Card> five)
        {
            List<int> ranks = five.Select(c => c.rank).OrderByDescending(r => r).ToList();
            bool flush = five.All(c => c.suit == five[0].suit);
            List<int> distinct = ranks.Distinct().ToList();
            int straightHigh = 0;
            if (distinct.Count == 5)
            {
                if (ranks[0] - ranks[4] == 4)
                {
                    straightHigh = ranks[0];
                }
                else if (ranks.SequenceEqual(new[] { 14, 5, 4, 3, 2 }))
                {
                    straightHigh = 5;
                }
            }
            List<IGrouping<int, int>> groups = ranks.GroupBy(r => r).OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key).ToList();
            int category;
            List<int> order;
            if (straightHigh > 0 && flush)
            {
                category = 8;
                order = new List<int> { straightHigh };
            }
            else if (groups[0].Count() == 4)
            {
                category = 7;
                order = groups.Select(g => g.Key).ToList();
            }
            else if (groups[0].Count() == 3 && groups.Count > 1 && groups[1].Count() == 2)
            {
                category = 6;
                order = groups.Select(g => g.Key).ToList();
            }
            else if (flush)
            {
                category = 5;
                order = ranks;
            }
            else if (straightHigh > 0)
            {
                category = 4;
                order = new List<int> { straightHigh };
            }
            else if (groups[0].Count() == 3)
            {
                category = 3;
                order = groups.Select(g => g.Key).ToList();
            }
            else if (groups[0].Count() == 2 && groups[1].Count() == 2)
            {
                category = 2;
                order = groups.Select(g => g.Key).ToList();
            }
            else if (groups[0].Count() == 2)
            {
                category = 1;
                order = groups.Select(g => g.Key).ToList();
            }
            else
            {
                category = 0;
                order = ranks;
            }
            long value = category;
            for (int i = 0; i < 5; i++)
            {
                value = value * 15 + (i < order.Count ? order[i] : 0);
            }
            return value;
        }
    }
}
