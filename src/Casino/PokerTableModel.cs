using System;
using System.Collections.Generic;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Poker;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Casino
{
    /// <summary>
    /// The client's picture of the table the player sits at or watches: who sits where, the hand
    /// in progress (seats dealt in and still in, hole and community cards, bets, pot, the seat
    /// with action and what the user may call or raise), the winners of the last hand and the
    /// tournament standing. The table state machine applies the server's table packets to it
    /// through the methods below and then fires the game event that the table UI reads it on.
    /// </summary>
    public class PokerTableModel
    {
        public enum TournamentState
        {
            NotStarted,
            Started,
            Finished
        }

        public const int NoSeat = -1;
        public const int MaxCommunityCards = 5;
        public const int HoleCardCount = 2;

        private PlayerData[] players;
        private readonly List<SmartfoxCard> communityCards = new List<SmartfoxCard>(MaxCommunityCards);
        private readonly List<long> pots = new List<long>();
        private long lastRaiseIncrement;
        private long serverMinimumRaise;
        private long serverMaximumRaise;
        private long serverCallAmount = -1;

        public PokerTableModel(TableConfiguration config)
        {
            this.config = config;
            players = new PlayerData[config.numberOfSeats];
            seatsDealtInThisHand = new List<int>();
            seatsStillInHand = new List<int>();
            seatsWhoWonLastPot = new List<int>();
            holeCardsBySeat = new Dictionary<int, SmartfoxCard[]>();
            userSeat = NoSeat;
            seatWithAction = NoSeat;
            smallBlindSeat = NoSeat;
            bigBlindSeat = NoSeat;
            dealerSeat = NoSeat;
            tournamentState = TournamentState.NotStarted;
        }

        #region Table settings

        public TableConfiguration config { get; private set; }

        public int numberOfSeats
        {
            get { return config.numberOfSeats; }
        }

        public long minimumBuyIn
        {
            get { return config.minimumBuyIn; }
        }

        public int shootoutRound
        {
            get { return config.shootoutRound; }
        }

        public int timeLimitPerTurnInSeconds
        {
            get { return config.timeLimitPerTurn; }
        }

        public ServerInformation.ServerType serverType
        {
            get { return config.tableServerType; }
        }

        public SubGameConfig subGameConfig { get; private set; }

        public SubGameMode subGameMode
        {
            get { return subGameConfig == null ? SubGameMode.None : subGameConfig.subGameMode; }
        }

        public string subGameId
        {
            get { return subGameConfig == null ? null : subGameConfig.gameId; }
        }

        public TableSceneConfig tableSceneConfig { get; private set; }

        #endregion

        #region Seats and players

        /// <summary>
        /// The user's seat, NoSeat while the user only watches.
        /// </summary>
        public int userSeat { get; private set; }

        public bool isUserSeated
        {
            get { return userSeat != NoSeat && GetPlayerBySeat(userSeat) != null; }
        }

        public bool IsUserSeated()
        {
            return isUserSeated;
        }

        /// <summary>
        /// Whether the user has sat down at this table at all; userSeatedTime is when it last did.
        /// </summary>
        public bool hasUserSeated { get; private set; }

        public DateTime userSeatedTime { get; private set; }

        public PlayerData UserPlayer
        {
            get { return GetPlayerBySeat(userSeat); }
        }

        public int numPlayersAtTable
        {
            get
            {
                int count = 0;
                foreach (PlayerData player in players)
                {
                    if (player != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public bool HasFreeSeat()
        {
            return numPlayersAtTable < numberOfSeats;
        }

        /// <summary>
        /// Null for an empty seat or a seat number outside the table.
        /// </summary>
        public PlayerData GetPlayerBySeat(int seatNumber)
        {
            if (seatNumber < 0 || seatNumber >= players.Length)
            {
                return null;
            }
            return players[seatNumber];
        }

        public PlayerData GetPlayerByChatId(int chatId)
        {
            foreach (PlayerData player in players)
            {
                if (player != null && player.chatId == chatId)
                {
                    return player;
                }
            }
            return null;
        }

        public PlayerData GetPlayerByZid(string zid)
        {
            foreach (PlayerData player in players)
            {
                if (player != null && player.zid == zid)
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// The seat the player sits in, NoSeat when the player is not at this table.
        /// </summary>
        public int GetSeatIndexOfPlayer(PlayerData player)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null && players[i] == player)
                {
                    return i;
                }
            }
            return NoSeat;
        }

        #endregion

        #region Hand

        public long handNumber { get; private set; }

        /// <summary>
        /// True from the deal of the hole cards until the pot is awarded.
        /// </summary>
        public bool isHandInProgress { get; private set; }

        public List<int> seatsDealtInThisHand { get; private set; }

        /// <summary>
        /// Seats dealt in that have not folded. After the pot is awarded they stay, so the
        /// showdown can be shown, until the table is cleared for the next hand.
        /// </summary>
        public List<int> seatsStillInHand { get; private set; }

        public int dealerSeat { get; private set; }

        public int smallBlindSeat { get; private set; }

        public int bigBlindSeat { get; private set; }

        /// <summary>
        /// Known hole cards: the user's own, and other players' once shown (all-in or showdown).
        /// </summary>
        public Dictionary<int, SmartfoxCard[]> holeCardsBySeat { get; private set; }

        /// <summary>
        /// Set by the table script once the dealing animation of this hand has finished.
        /// </summary>
        public bool holesDealtOnClient { get; set; }

        public bool IsInHand(int seatNumber)
        {
            return seatsStillInHand.Contains(seatNumber);
        }

        public bool isUserInHand
        {
            get { return isUserSeated && IsInHand(userSeat); }
        }

        public bool wasUserDealtInHand
        {
            get { return isUserSeated && seatsDealtInThisHand.Contains(userSeat); }
        }

        /// <summary>
        /// Whether the user has been dealt cards since sitting down at this table.
        /// </summary>
        public bool userWasDealtCards { get; private set; }

        public bool hasUserFolded
        {
            get { return wasUserDealtInHand && !IsInHand(userSeat); }
        }

        public bool HoleCardsAreRevealed(int seatNumber)
        {
            SmartfoxCard[] cards;
            return holeCardsBySeat.TryGetValue(seatNumber, out cards) && cards != null && cards.Length == HoleCardCount && cards[0] != null && cards[1] != null;
        }

        public bool UserSeatedWithHoleCards()
        {
            PlayerData user = UserPlayer;
            return user != null && user.AreHoleCardsValid();
        }

        public int activeCommunityCardCount
        {
            get { return communityCards.Count; }
        }

        /// <summary>
        /// Null for a card not dealt yet.
        /// </summary>
        public SmartfoxCard GetCommunityCardByIndex(int index)
        {
            if (index < 0 || index >= communityCards.Count)
            {
                return null;
            }
            return communityCards[index];
        }

        public List<SmartfoxCard> GetCommunityCards()
        {
            return new List<SmartfoxCard>(communityCards);
        }

        #endregion

        #region Betting

        /// <summary>
        /// Chips collected into the pots; bets of the current round are not in it yet.
        /// </summary>
        public long potSize
        {
            get
            {
                long total = 0;
                foreach (long pot in pots)
                {
                    total += pot;
                }
                return total;
            }
        }

        public List<long> GetPots()
        {
            return new List<long>(pots);
        }

        /// <summary>
        /// Bets and blinds in front of the players still in the hand, this round.
        /// </summary>
        public long totalBetAndBlindPlayersInHand
        {
            get
            {
                long total = 0;
                foreach (int seat in seatsStillInHand)
                {
                    PlayerData player = GetPlayerBySeat(seat);
                    if (player != null)
                    {
                        total += player.betAndBlind;
                    }
                }
                return total;
            }
        }

        /// <summary>
        /// The pot plus every bet of this round, folded players' included: what a winner takes.
        /// </summary>
        public long potTotal
        {
            get
            {
                long total = potSize;
                foreach (int seat in seatsDealtInThisHand)
                {
                    PlayerData player = GetPlayerBySeat(seat);
                    if (player != null)
                    {
                        total += player.betAndBlind;
                    }
                }
                return total;
            }
        }

        public int seatWithAction { get; private set; }

        public bool isUserSeatWithAction
        {
            get { return isUserSeated && seatWithAction == userSeat; }
        }

        /// <summary>
        /// Set when the user's fold, call or raise has been sent and the server has not yet
        /// answered; cleared when the action moves on.
        /// </summary>
        public bool hasUserPerformedActionOnClient { get; set; }

        /// <summary>
        /// Seconds of the current turn already gone when the table state arrived.
        /// </summary>
        public float turnTimeElapsed { get; private set; }

        /// <summary>
        /// Seconds a turn lasts.
        /// </summary>
        public float turnTimeout
        {
            get { return internalTurnTimeout > 0 ? internalTurnTimeout : config.timeLimitPerTurn; }
        }
        private float internalTurnTimeout;

        public long highestBet
        {
            get
            {
                long highest = 0;
                foreach (int seat in seatsDealtInThisHand)
                {
                    PlayerData player = GetPlayerBySeat(seat);
                    if (player != null && player.betAndBlind > highest)
                    {
                        highest = player.betAndBlind;
                    }
                }
                return highest;
            }
        }

        /// <summary>
        /// Chips the user has to add to stay in: while it is the user's turn the amount the server
        /// named, otherwise the highest bet less the user's own; no more than the user's stack.
        /// </summary>
        public long callAmount
        {
            get
            {
                PlayerData user = UserPlayer;
                if (user == null)
                {
                    return 0;
                }
                long toCall = (isUserSeatWithAction && serverCallAmount >= 0) ? serverCallAmount : highestBet - user.betAndBlind;
                if (toCall < 0)
                {
                    toCall = 0;
                }
                return Math.Min(toCall, user.tableStack);
            }
        }

        public bool canCall
        {
            get { return callAmount > 0; }
        }

        /// <summary>
        /// The smallest total bet the user may raise to: the highest bet plus the last raise, at
        /// least a big blind more, and never more than the user can put in.
        /// </summary>
        public long minimumRaise
        {
            get
            {
                long increment = Math.Max(lastRaiseIncrement, config.bigBlind);
                long minimum = Math.Max(highestBet + increment, serverMinimumRaise);
                long maximum = maximumRaise;
                return (maximum > 0 && minimum > maximum) ? maximum : minimum;
            }
        }

        /// <summary>
        /// The largest total bet the user may make: everything in front of and behind the user
        /// (no limit), or the server's cap for the table when it sends one. 0 without a user.
        /// </summary>
        public long maximumRaise
        {
            get
            {
                PlayerData user = UserPlayer;
                if (user == null)
                {
                    return serverMaximumRaise;
                }
                long allIn = user.tableStack + user.betAndBlind;
                return serverMaximumRaise > 0 ? Math.Min(serverMaximumRaise, allIn) : allIn;
            }
        }

        #endregion

        #region Winners

        /// <summary>
        /// Showdown winners of the last hand, null until a showdown and after the table clears.
        /// </summary>
        public List<PokerWinner> winnerList { get; private set; }

        /// <summary>
        /// The player who won the last pot because everyone else folded, null otherwise.
        /// </summary>
        public PlayerData defaultWinner { get; private set; }

        public List<int> seatsWhoWonLastPot { get; private set; }

        /// <summary>
        /// How long the pot takes to reach the winners (lever
        /// feature.UnifiedClient.WinnersAnimationDurationMilliseconds, 3000 by default).
        /// </summary>
        public int winnersAnimationDurationMilliseconds
        {
            get { return CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.WinnersAnimationDurationMilliseconds", 3000); }
        }

        #endregion

        #region Tournament

        public TournamentState tournamentState { get; private set; }

        /// <summary>
        /// The user's finishing place in a tournament, 0 until the user finishes.
        /// </summary>
        public int placeInTournament { get; private set; }

        public long tournamentChipsWon { get; private set; }

        public long tournamentExperienceEarned { get; private set; }

        public MttStateModel mttModel { get; private set; }

        public TournamentStateModel tournamentModel { get; private set; }

        public int eventMasteryLevel { get; private set; }

        public bool eventMasteryLevelUpdated { get; private set; }

        public int eventProgress { get; private set; }

        public int eventProgressMax { get; private set; }

        public static string TournamentStateToZTrackString(TournamentState state)
        {
            switch (state)
            {
                case TournamentState.Started:
                    return "started";
                case TournamentState.Finished:
                    return "finished";
                default:
                    return "not_started";
            }
        }

        #endregion

        #region Applying server data

        /// <summary>
        /// Replaces everything with a full table snapshot (on joining and on every table state).
        /// </summary>
        public void ApplyTableData(PokerTableData data)
        {
            players = new PlayerData[config.numberOfSeats];
            for (int seat = 0; seat < data.players.Length && seat < players.Length; seat++)
            {
                players[seat] = data.players[seat];
            }

            int previousUserSeat = userSeat;
            userSeat = data.userSeatNumber;
            if (userSeat != NoSeat && previousUserSeat == NoSeat)
            {
                MarkUserSeated();
            }

            handNumber = data.handNumber;
            dealerSeat = data.dealerSeatNumber;
            seatsDealtInThisHand = data.seatsDealtInThisHand != null ? new List<int>(data.seatsDealtInThisHand) : new List<int>();
            seatsStillInHand = new List<int>(data.seatsStillInHand);
            isHandInProgress = seatsDealtInThisHand.Count > 0 && seatsStillInHand.Count > 1;
            seatWithAction = data.seatNumberWithAction;
            hasUserPerformedActionOnClient = false;

            communityCards.Clear();
            if (data.communityCards != null)
            {
                foreach (SmartfoxCard card in data.communityCards)
                {
                    if (card != null && communityCards.Count < MaxCommunityCards)
                    {
                        communityCards.Add(card);
                    }
                }
            }

            pots.Clear();
            if (data.pots != null)
            {
                pots.AddRange(data.pots);
            }

            holeCardsBySeat.Clear();
            foreach (PlayerData player in players)
            {
                if (player != null && player.AreHoleCardsValid())
                {
                    holeCardsBySeat[player.seatNumber] = new SmartfoxCard[] { player.firstHoleCard, player.secondHoleCard };
                }
            }
            PlayerData user = UserPlayer;
            if (user != null && data.holeCards != null && data.holeCards.Length >= HoleCardCount && data.holeCards[0] != null && data.holeCards[1] != null)
            {
                user.firstHoleCard = data.holeCards[0];
                user.secondHoleCard = data.holeCards[1];
                holeCardsBySeat[user.seatNumber] = new SmartfoxCard[] { data.holeCards[0], data.holeCards[1] };
            }
            if (wasUserDealtInHand)
            {
                userWasDealtCards = true;
            }
            holesDealtOnClient = isHandInProgress;

            serverMinimumRaise = data.minimumRaiseAmount;
            serverMaximumRaise = data.maximumRaiseAmount;
            lastRaiseIncrement = 0;
            turnTimeElapsed = (float)data.timeElapsed;
            internalTurnTimeout = (float)data.turnTimeout;

            if (data.smallBlind > 0)
            {
                config.smallBlind = data.smallBlind;
            }
            if (data.bigBlind > 0)
            {
                config.bigBlind = data.bigBlind;
            }
            subGameConfig = data.subGameConfig;
            tableSceneConfig = data.tableSceneConfig;
            if (data.mttModel != null)
            {
                mttModel = data.mttModel;
                if (mttModel.IsInProgress())
                {
                    tournamentState = TournamentState.Started;
                }
            }
            if (data.tournamentModel != null)
            {
                tournamentModel = data.tournamentModel;
            }

            winnerList = null;
            defaultWinner = null;
        }

        /// <summary>
        /// A player took a seat. Returns false for a seat outside the table.
        /// </summary>
        public bool SeatPlayer(PlayerData player)
        {
            if (player == null || player.seatNumber < 0 || player.seatNumber >= players.Length)
            {
                return false;
            }
            players[player.seatNumber] = player;
            if (player.IsUser())
            {
                userSeat = player.seatNumber;
                MarkUserSeated();
            }
            return true;
        }

        /// <summary>
        /// A player left the seat; returns that player, null for an empty seat. A player who
        /// leaves during a hand is out of it.
        /// </summary>
        public PlayerData RemovePlayer(int seatNumber)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player == null)
            {
                return null;
            }
            players[seatNumber] = null;
            seatsStillInHand.Remove(seatNumber);
            holeCardsBySeat.Remove(seatNumber);
            if (seatNumber == userSeat)
            {
                userSeat = NoSeat;
                userWasDealtCards = false;
            }
            if (seatWithAction == seatNumber)
            {
                seatWithAction = NextSeatToAct(seatNumber);
            }
            return player;
        }

        /// <summary>
        /// The hole cards are dealt: a new hand starts with the given seats. The blinds are posted
        /// by the small blind seat and the next seat dealt in, and the action goes to the seat
        /// after the big blind. holeCards are the user's own cards, for userSeatNumber.
        /// </summary>
        public void StartHand(List<int> seatsDealt, int smallBlindSeatNumber, int userSeatNumber, SmartfoxCard[] holeCards)
        {
            handNumber++;
            foreach (PlayerData player in players)
            {
                if (player != null)
                {
                    player.ClearHand();
                }
            }
            ResetHandState();

            seatsDealtInThisHand = new List<int>();
            foreach (int seat in seatsDealt)
            {
                if (GetPlayerBySeat(seat) != null && !seatsDealtInThisHand.Contains(seat))
                {
                    seatsDealtInThisHand.Add(seat);
                }
            }
            seatsDealtInThisHand.Sort();
            seatsStillInHand = new List<int>(seatsDealtInThisHand);
            isHandInProgress = seatsDealtInThisHand.Count > 0;

            if (userSeatNumber != NoSeat && GetPlayerBySeat(userSeatNumber) != null)
            {
                userSeat = userSeatNumber;
                if (!hasUserSeated)
                {
                    MarkUserSeated();
                }
            }
            PlayerData user = UserPlayer;
            if (user != null && holeCards != null && holeCards.Length >= HoleCardCount && seatsDealtInThisHand.Contains(user.seatNumber))
            {
                user.firstHoleCard = holeCards[0];
                user.secondHoleCard = holeCards[1];
                holeCardsBySeat[user.seatNumber] = new SmartfoxCard[] { holeCards[0], holeCards[1] };
                userWasDealtCards = true;
            }

            smallBlindSeat = seatsDealtInThisHand.Contains(smallBlindSeatNumber) ? smallBlindSeatNumber : NoSeat;
            bigBlindSeat = NoSeat;
            if (smallBlindSeat != NoSeat)
            {
                // The button sits before the small blind; heads up the small blind has it.
                dealerSeat = seatsDealtInThisHand.Count == 2 ? smallBlindSeat : PreviousSeatDealt(smallBlindSeat);
                bigBlindSeat = NextSeatDealt(smallBlindSeat);
                PostBlind(smallBlindSeat, PlayerData.BetAction.SmallBlindPosted, config.smallBlind);
                PostBlind(bigBlindSeat, PlayerData.BetAction.BigBlindPosted, config.bigBlind);
                seatWithAction = NextSeatToAct(bigBlindSeat);
            }
            else
            {
                seatWithAction = seatsDealtInThisHand.Count > 0 ? seatsDealtInThisHand[0] : NoSeat;
            }
        }

        /// <summary>
        /// A player called (or checked when betAmount does not raise the bet). betAmount is the
        /// player's total bet for the round and chipTotal the stack left behind.
        /// </summary>
        public void ApplyCall(int seatNumber, long betAmount, long chipTotal)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player == null)
            {
                return;
            }
            // The stack is set first: a call records the stack it leaves behind.
            player.SetTableStack(chipTotal, player.bankroll);
            if (betAmount <= player.betAndBlind)
            {
                player.Check();
            }
            else
            {
                player.Call(betAmount);
            }
            AdvanceAction(seatNumber);
        }

        /// <summary>
        /// A player bet or raised to betAmount for the round, keeping chipTotal behind.
        /// </summary>
        public void ApplyRaise(int seatNumber, long betAmount, long chipTotal)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player == null)
            {
                return;
            }
            long previousHighest = highestBet;
            if (betAmount > previousHighest)
            {
                lastRaiseIncrement = Math.Max(lastRaiseIncrement, betAmount - previousHighest);
                player.Raise(betAmount, chipTotal);
            }
            else
            {
                player.SetTableStack(chipTotal, player.bankroll);
                player.Call(betAmount);
            }
            AdvanceAction(seatNumber);
        }

        /// <summary>
        /// A player went all in: betAmount is the total bet for the round; a raise when it tops
        /// the highest bet, a call otherwise.
        /// </summary>
        public void ApplyAllIn(int seatNumber, long betAmount, long remainingChips)
        {
            ApplyRaise(seatNumber, betAmount, remainingChips);
        }

        public void ApplyFold(int seatNumber)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player != null)
            {
                player.Fold();
            }
            seatsStillInHand.Remove(seatNumber);
            AdvanceAction(seatNumber);
        }

        /// <summary>
        /// Community cards are dealt (three on the flop, one on the turn and river). The round's
        /// bets go to the pot and the first seat after the dealer still in the hand acts.
        /// </summary>
        public void DealCommunityCards(IEnumerable<SmartfoxCard> cards)
        {
            CollectBetsIntoPot();
            foreach (SmartfoxCard card in cards)
            {
                if (card != null && communityCards.Count < MaxCommunityCards)
                {
                    communityCards.Add(card);
                }
            }
            int from = dealerSeat != NoSeat ? dealerSeat : (smallBlindSeat != NoSeat ? PreviousSeatDealt(smallBlindSeat) : NoSeat);
            seatWithAction = from == NoSeat ? NextSeatToAct(players.Length - 1) : NextSeatToAct(from);
        }

        /// <summary>
        /// Moves the bets of the round in front of the players into the pot.
        /// </summary>
        public void CollectBetsIntoPot()
        {
            long collected = 0;
            foreach (int seat in seatsDealtInThisHand)
            {
                PlayerData player = GetPlayerBySeat(seat);
                if (player != null)
                {
                    collected += player.betAndBlind;
                    player.ResetBet();
                }
            }
            if (collected > 0)
            {
                if (pots.Count == 0)
                {
                    pots.Add(collected);
                }
                else
                {
                    pots[pots.Count - 1] += collected;
                }
            }
            lastRaiseIncrement = 0;
            serverCallAmount = -1;
            hasUserPerformedActionOnClient = false;
        }

        /// <summary>
        /// The server tells the user it is their turn, with chipsToCall to stay in.
        /// </summary>
        public void ApplyUserTurn(long chipsToCall)
        {
            if (!isUserSeated)
            {
                return;
            }
            seatWithAction = userSeat;
            hasUserPerformedActionOnClient = false;
            serverCallAmount = chipsToCall;
            turnTimeElapsed = 0f;
        }

        /// <summary>
        /// Everyone else folded: the seat takes every pot without a showdown.
        /// </summary>
        public PlayerData ApplyDefaultWinner(int seatNumber, long newTableStack, ICollection<int> potsWon)
        {
            PlayerData winner = GetPlayerBySeat(seatNumber);
            seatsWhoWonLastPot = new List<int>();
            if (winner != null)
            {
                winner.HandleWinByDefault(newTableStack);
                seatsWhoWonLastPot.Add(seatNumber);
            }
            defaultWinner = winner;
            winnerList = null;
            EndHand();
            return winner;
        }

        /// <summary>
        /// A showdown settled the pots. Each winner's stack becomes its new table stack.
        /// </summary>
        public void ApplyWinners(List<PokerWinner> winners, IDictionary<int, SmartfoxCard[]> shownHoleCards)
        {
            if (shownHoleCards != null)
            {
                foreach (KeyValuePair<int, SmartfoxCard[]> shown in shownHoleCards)
                {
                    RevealHoleCards(shown.Key, shown.Value);
                }
            }

            seatsWhoWonLastPot = new List<int>();
            foreach (PokerWinner winner in winners)
            {
                PlayerData player = GetPlayerBySeat(winner.seatNumber);
                if (player != null)
                {
                    player.HandleWin(winner.chipsWon, winner.newTableStack);
                }
                if (!seatsWhoWonLastPot.Contains(winner.seatNumber))
                {
                    seatsWhoWonLastPot.Add(winner.seatNumber);
                }
            }
            winnerList = winners;
            defaultWinner = null;
            EndHand();
        }

        /// <summary>
        /// Shows a player's hole cards (all in or showdown).
        /// </summary>
        public void RevealHoleCards(int seatNumber, IList<SmartfoxCard> cards)
        {
            if (cards == null || cards.Count < HoleCardCount)
            {
                return;
            }
            holeCardsBySeat[seatNumber] = new SmartfoxCard[] { cards[0], cards[1] };
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player != null)
            {
                player.firstHoleCard = cards[0];
                player.secondHoleCard = cards[1];
            }
        }

        /// <summary>
        /// The table is cleared for the next hand: cards, bets, pots, winners and the seats of the
        /// last hand go.
        /// </summary>
        public void ClearHand()
        {
            foreach (PlayerData player in players)
            {
                if (player != null)
                {
                    player.ClearHand();
                }
            }
            ResetHandState();
            isHandInProgress = false;
            seatsDealtInThisHand = new List<int>();
            seatsStillInHand = new List<int>();
            seatWithAction = NoSeat;
            holesDealtOnClient = false;
        }

        public void UpdatePlayerStack(int seatNumber, long tableStack)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player != null)
            {
                player.SetTableStack(tableStack, player.bankroll);
            }
        }

        /// <summary>
        /// Chips added to a player's stack by auto rebuy or auto top off.
        /// </summary>
        public void AddChipsToPlayer(int seatNumber, long amount)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player != null)
            {
                player.SetTableStack(player.tableStack + amount, player.bankroll - amount);
            }
        }

        public void ChangeBlinds(long newBigBlind)
        {
            config.bigBlind = newBigBlind;
            config.smallBlind = newBigBlind / 2;
        }

        public void SetTournamentState(TournamentState state)
        {
            tournamentState = state;
        }

        public void SetMttState(MttStateModel mtt, TournamentStateModel tournament)
        {
            if (mtt != null)
            {
                mttModel = mtt;
                if (mtt.IsInProgress())
                {
                    tournamentState = TournamentState.Started;
                }
                else if (mtt.mttState == MttState.Ended)
                {
                    tournamentState = TournamentState.Finished;
                }
            }
            if (tournament != null)
            {
                tournamentModel = tournament;
            }
        }

        /// <summary>
        /// The user is out of the tournament (or won it) in the given place.
        /// </summary>
        public void ApplyTournamentResult(int place, long chipsWon, long experienceEarned)
        {
            placeInTournament = place;
            tournamentChipsWon = chipsWon;
            tournamentExperienceEarned = experienceEarned;
            tournamentState = TournamentState.Finished;
        }

        public void ApplyEventProgress(bool hasLeveledUp, int masteryLevel, int progress, int progressMax)
        {
            eventMasteryLevelUpdated = hasLeveledUp;
            eventMasteryLevel = masteryLevel;
            eventProgress = progress;
            eventProgressMax = progressMax;
        }

        #endregion

        #region Seat order

        /// <summary>
        /// The first seat after fromSeat, going round the table, that is still in the hand and
        /// has chips to bet. NoSeat when nobody is left to act.
        /// </summary>
        public int NextSeatToAct(int fromSeat)
        {
            int count = players.Length;
            for (int step = 1; step <= count; step++)
            {
                int seat = ((fromSeat + step) % count + count) % count;
                PlayerData player = GetPlayerBySeat(seat);
                if (IsInHand(seat) && player != null && player.tableStack > 0)
                {
                    return seat;
                }
            }
            return NoSeat;
        }

        private int NextSeatDealt(int fromSeat)
        {
            int count = players.Length;
            for (int step = 1; step <= count; step++)
            {
                int seat = (fromSeat + step) % count;
                if (seatsDealtInThisHand.Contains(seat))
                {
                    return seat;
                }
            }
            return NoSeat;
        }

        private int PreviousSeatDealt(int fromSeat)
        {
            int count = players.Length;
            for (int step = 1; step <= count; step++)
            {
                int seat = ((fromSeat - step) % count + count) % count;
                if (seatsDealtInThisHand.Contains(seat))
                {
                    return seat;
                }
            }
            return NoSeat;
        }

        /// <summary>
        /// After an action the turn passes on, unless the betting round is over: fewer than two
        /// players left who can act, or everyone who can act has acted and matched the highest
        /// bet. Then nobody acts until the next cards.
        /// </summary>
        private void AdvanceAction(int actingSeat)
        {
            hasUserPerformedActionOnClient = false;
            serverCallAmount = -1;
            if (seatsStillInHand.Count < 2)
            {
                seatWithAction = NoSeat;
                return;
            }

            long highest = highestBet;
            int canAct = 0;
            bool roundOpen = false;
            bool allMatched = true;
            foreach (int seat in seatsStillInHand)
            {
                PlayerData player = GetPlayerBySeat(seat);
                if (player == null || player.tableStack <= 0)
                {
                    continue;
                }
                canAct++;
                bool matched = player.betAndBlind >= highest;
                bool acted = player.lastBetActionTakenThisRound != PlayerData.BetAction.None
                    && player.lastBetActionTakenThisRound != PlayerData.BetAction.SmallBlindPosted
                    && player.lastBetActionTakenThisRound != PlayerData.BetAction.BigBlindPosted;
                allMatched &= matched;
                if (!matched || !acted)
                {
                    roundOpen = true;
                }
            }

            // With one player left able to bet, nobody can answer a raise: once that player has
            // matched the bet the round is over.
            if (canAct == 0 || !roundOpen || (canAct == 1 && allMatched))
            {
                seatWithAction = NoSeat;
                return;
            }
            seatWithAction = NextSeatToAct(actingSeat);
        }

        private void PostBlind(int seatNumber, PlayerData.BetAction blindType, long amount)
        {
            PlayerData player = GetPlayerBySeat(seatNumber);
            if (player == null || amount <= 0)
            {
                return;
            }
            long posted = Math.Min(amount, player.tableStack);
            player.PostBlind(blindType, posted, player.tableStack - posted);
        }

        private void ResetHandState()
        {
            communityCards.Clear();
            pots.Clear();
            holeCardsBySeat.Clear();
            winnerList = null;
            defaultWinner = null;
            lastRaiseIncrement = 0;
            serverMinimumRaise = 0;
            serverCallAmount = -1;
            hasUserPerformedActionOnClient = false;
            turnTimeElapsed = 0f;
        }

        /// <summary>
        /// The pot is awarded. Bets and pots stay on the table, for the payout to be shown, until
        /// the table is cleared.
        /// </summary>
        private void EndHand()
        {
            isHandInProgress = false;
            seatWithAction = NoSeat;
            serverCallAmount = -1;
            hasUserPerformedActionOnClient = false;
        }

        private void MarkUserSeated()
        {
            hasUserSeated = true;
            userSeatedTime = DateTime.Now;
        }

        #endregion
    }
}
