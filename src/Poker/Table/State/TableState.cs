/*
 * Turns the table packets the session delivers into changes on the shared PokerTableModel and into
 * notifications for the rest of the game. A concrete state registers handlers with
 * SetResponseHandler, usually starting with AddCommonHandlers, and the state machine passes each
 * packet to HandleResponse, whose bool says whether the packet was taken. Every handler follows
 * the same order: cast the packet to its expected type and return false on a mismatch, change the
 * model, then fire state-machine events through the Fire helpers with data keyed by the constants
 * here, and raise the static events for listeners outside the machine. Events are fired only after
 * the model changes, so listeners that read the model see the updated table.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.Notifications;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Player;

namespace Wellezo.Poker.Table.State
{
    /// <summary>
    /// Base of the table states. A state answers the table packets it registered a
    /// TableStateResponseHandler for; the packets every seated state shares (seats taken and
    /// left, gifts, blinds, buy-in errors, level ups, tournament news, table state refreshes) are
    /// added by AddCommonHandlers. The static events let features follow every table without
    /// subscribing to a state machine.
    /// </summary>
    public abstract class TableState : Wellezo.Casino.StateMachine.State
    {
        public const string Channel = "TableState";

        /// <summary>
        /// Aliases of the packet types' command names; HandleResponse and TableCommands look
        /// packets up by these exact strings.
        /// </summary>
        public const string TableStateCommand = TableResponse.Command;
        public const string MttStateUpdateCommand = MttStateUpdate.Command;
        public const string SeatingArrangementsUpdatedCommand = SeatingArrangementsUpdated.Command;
        public const string UserLevelledUpCommand = Wellezo.Casino.Platform.SmartFox.Packets.Response.UserLevelledUp.Command;

        #region Event data keys
        /// <summary>
        /// Keys of the dictionaries the Fire helpers wrap in a CheckableDictionary; listeners read
        /// event data by these names, so renaming one breaks every reader of that event.
        /// </summary>
        public const string SeatNumberKey = "SeatNumber";
        public const string UserSeatKey = "UserSeat";
        public const string MarkTurnSeatKey = "MarkTurnSeat";
        public const string TurnTimeoutKey = "TurnTimeout";
        public const string PotTotalKey = "PotTotal";
        public const string WinnersKey = "Winners";
        public const string DefaultWinnerKey = "DefaultWinner";
        public const string LeveledUpKey = "LeveledUp";
        public const string TipAmountKey = "TipAmount";
        #endregion

        /// <summary>
        /// Every command the table state machine listens for on the session.
        /// </summary>
        public static readonly string[] TableCommands = new string[]
        {
            TableStateCommand,
            SitJoined.Command,
            StoodUp.Command,
            DealHoleCards.Command,
            Flop.Command,
            Street.Command,
            River.Command,
            Call.Command,
            Bet.Command,
            AllIn.Command,
            Fold.Command,
            CallOption.Command,
            AllInWar.Command,
            DefaultWinner.Command,
            Wellezo.Casino.Platform.SmartFox.Packets.Response.Winners.WinnersResponse.Command,
            Clear.Command,
            AutoChips.Command,
            Wellezo.Casino.Platform.SmartFox.Packets.Response.BuyInError.Command,
            BlindsChange.Command,
            Wellezo.Casino.Platform.SmartFox.Packets.Response.BoughtGift.Command,
            UserLevelledUpCommand,
            CompetitionEventsMasteryLevelUpdate.Command,
            MttStateUpdateCommand,
            SeatingArrangementsUpdatedCommand,
            TournamentResult.Command,
            DealerTipped.Command
        };

        /// <summary>
        /// What PokerOnDefaultWinner carries: the player who took the pot without a showdown.
        /// </summary>
        public class DefaultWinnerData
        {
            /// <summary>
            /// Keeps the HashSet passed in, not a copy, so later changes the caller makes to that
            /// set show through potsWon.
            /// </summary>
            public DefaultWinnerData(PlayerData playerData, HashSet<int> potsWon)
            {
                this.playerData = playerData;
                this.potsWon = potsWon;
            }

            public PlayerData playerData { get; private set; }

            /// <summary>
            /// Ids of the pots this player took; as a HashSet each pot id appears at most once.
            /// </summary>
            public HashSet<int> potsWon { get; private set; }
        }

        #region Static events
        /// <summary>
        /// Signatures of the static events below, which carry plain values or the packet itself
        /// instead of the CheckableDictionary the state-machine events use.
        /// </summary>
        public delegate void TableStateReceivedHandler(PokerTableData tableData);
        public delegate void UserLevelledUpHandler(int level);
        public delegate void BoughtGiftHandler(int fromSeat, int toSeat, int giftId);
        public delegate void BuyInErrorHandler(long availableAmount);
        public delegate void HandWonHandler(List<PokerWinner> winners);
        public delegate void NewHandStartedHandler(long handNumber);
        public delegate void PlayerJoinedTableHandler(SitJoined sitJoined);
        public delegate void PlayerStoodUpHandler(PlayerData player);
        public delegate void PlayerWonByDefaultHandler(int seatNumber, long newTableStack, HashSet<int> potIdsWon);
        public delegate void SitTakenHandler(int seatNumber);
        public delegate void TournamentOverHandler(int playersLeftInRoom, long chipsWon, long experienceEarned);
        public delegate void UserSeatChangedHandler(int userBackendSeatNumber);

        /// <summary>
        /// A table state arrived and has been applied to the model.
        /// </summary>
        public static event TableStateReceivedHandler TableStateReceived;
        /// <summary>
        /// These events are static, so one subscription hears every table state of every machine;
        /// nothing in this class removes subscribers, so a subscriber must unsubscribe itself.
        /// </summary>
        public static event UserLevelledUpHandler UserLevelledUp;
        public static event BoughtGiftHandler BoughtGift;
        public static event BuyInErrorHandler BuyInError;
        public static event HandWonHandler HandWon;
        public static event NewHandStartedHandler NewHandStarted;
        public static event PlayerJoinedTableHandler PlayerJoinedTable;
        public static event PlayerStoodUpHandler PlayerStoodUp;
        public static event PlayerWonByDefaultHandler PlayerWonByDefault;

        /// <summary>
        /// Another player took the last free seat while the user was not seated.
        /// </summary>
        public static event SitTakenHandler SitTaken;
        /// <summary>
        /// OnTournamentResult passes result.place as the first argument, then the chips won and the
        /// experience earned.
        /// </summary>
        public static event TournamentOverHandler TournamentOver;
        public static event UserSeatChangedHandler UserSeatChanged;
        #endregion

        /// <summary>
        /// One handler per command for this state only; a command with no entry here is refused by
        /// HandleResponse with false.
        /// </summary>
        private readonly Dictionary<string, TableStateResponseHandler> responseHandlers = new Dictionary<string, TableStateResponseHandler>();

        /// <summary>
        /// Set once by the constructor; the Fire helpers send every event through this machine.
        /// </summary>
        protected TableStateMachine tableStateMachine { get; private set; }

        /// <summary>
        /// Read through the machine on every access, so all states of one machine work on the same
        /// model and a state keeps no table data of its own.
        /// </summary>
        protected PokerTableModel table
        {
            get { return tableStateMachine.table; }
        }

        /// <summary>
        /// Also assigns parentStateMachine, so the base State belongs to the same machine the
        /// handlers fire their events on.
        /// </summary>
        protected TableState(TableStateMachine tableStateMachine)
        {
            this.tableStateMachine = tableStateMachine;
            parentStateMachine = tableStateMachine;
        }

        /// <summary>
        /// Runs the handler this state has for the command; false when it has none or the handler
        /// did not take the packet.
        /// </summary>
        public bool HandleResponse(string command, ISmartFoxPacket packet)
        {
            TableStateResponseHandler handler;
            // Example: a Flop.Command packet reaching a state that only called AddCommonHandlers
            // finds no entry, returns false and leaves the model untouched.
            if (!responseHandlers.TryGetValue(command, out handler))
            {
                return false;
            }
            return handler(command, packet);
        }

        /// <summary>
        /// A later handler for the same command replaces the earlier one.
        /// </summary>
        protected void SetResponseHandler(string command, TableStateResponseHandler handler)
        {
            // Indexer assignment rather than Add, so registering the same command twice never
            // throws; the later handler simply wins.
            responseHandlers[command] = handler;
        }

        /// <summary>
        /// Call this before any SetResponseHandler meant to replace one of these common handlers,
        /// because whichever registration comes last stays in effect.
        /// </summary>
        protected void AddCommonHandlers()
        {
            SetResponseHandler(TableStateCommand, OnTableState);
            SetResponseHandler(SitJoined.Command, OnSitJoined);
            SetResponseHandler(StoodUp.Command, OnStoodUp);
            SetResponseHandler(AllInWar.Command, OnAllInWar);
            SetResponseHandler(AutoChips.Command, OnAutoChips);
            SetResponseHandler(Wellezo.Casino.Platform.SmartFox.Packets.Response.BuyInError.Command, OnBuyInError);
            SetResponseHandler(BlindsChange.Command, OnBlindsChange);
            SetResponseHandler(Wellezo.Casino.Platform.SmartFox.Packets.Response.BoughtGift.Command, OnBoughtGift);
            SetResponseHandler(UserLevelledUpCommand, OnUserLevelledUp);
            SetResponseHandler(CompetitionEventsMasteryLevelUpdate.Command, OnMasteryLevelUpdate);
            SetResponseHandler(MttStateUpdateCommand, OnMttStateUpdate);
            SetResponseHandler(SeatingArrangementsUpdatedCommand, OnSeatingArrangementsUpdated);
            SetResponseHandler(TournamentResult.Command, OnTournamentResult);
            SetResponseHandler(DealerTipped.Command, OnDealerTipped);
        }

        #region Firing

        protected void Fire(string eventName)
        {
            // This overload sends null as the event data, so listeners of such events must not
            // expect a dictionary.
            tableStateMachine.FireEvent(eventName, null);
        }

        protected void Fire(string eventName, string key, object value)
        {
            // Builds a one-entry dictionary; for example Fire(FSMEvents.UserSit, SeatNumberKey, 3)
            // sends the data {SeatNumber: 3}.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(key, value);
            tableStateMachine.FireEvent(eventName, new CheckableDictionary(data));
        }

        protected void Fire(string eventName, Dictionary<string, object> data)
        {
            tableStateMachine.FireEvent(eventName, new CheckableDictionary(data));
        }

        protected void FirePotUpdated()
        {
            // potTotal is read from the model at the moment of the call, so this belongs after
            // every change to the pots.
            Fire(FSMEvents.PotsUpdated, PotTotalKey, table.potTotal);
        }

        /// <summary>
        /// The turn moved (or nobody acts until the next cards: MarkTurnSeat -1).
        /// </summary>
        protected void FireTurnChanged()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(MarkTurnSeatKey, table.seatWithAction);
            // Cast to double, so listeners always find TurnTimeout as a double whatever numeric
            // type turnTimeout has in the model.
            data.Add(TurnTimeoutKey, (double)table.turnTimeout);
            Fire(FSMEvents.TurnChanged, data);
        }

        protected static void RaiseTableStateReceived(PokerTableData tableData)
        {
            // Raised only when someone subscribed; invoking an event with no subscribers would
            // throw a NullReferenceException.
            if (TableStateReceived != null)
            {
                TableStateReceived(tableData);
            }
        }

        protected static void RaiseHandWon(List<PokerWinner> winners)
        {
            if (HandWon != null)
            {
                HandWon(winners);
            }
        }

        protected static void RaiseNewHandStarted(long handNumber)
        {
            if (NewHandStarted != null)
            {
                NewHandStarted(handNumber);
            }
        }

        protected static void RaisePlayerWonByDefault(int seatNumber, long newTableStack, HashSet<int> potIdsWon)
        {
            if (PlayerWonByDefault != null)
            {
                PlayerWonByDefault(seatNumber, newTableStack, potIdsWon);
            }
        }

        protected static void RaiseUserSeatChanged(int userSeat)
        {
            if (UserSeatChanged != null)
            {
                UserSeatChanged(userSeat);
            }
        }

        #endregion

        #region Common handlers

        /// <summary>
        /// The zid the server knows the user by, null before login.
        /// </summary>
        protected static string UserZid()
        {
            // Returns null both when no user exists and when userData is not a PokerUserData;
            // callers compare the result with packet zids and hand it to PokerTableData.
            if (CasinoApp.instance.user == null)
            {
                return null;
            }
            PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
            return userData == null ? null : userData.sfxZid;
        }

        /// <summary>
        /// Applies a full table snapshot and tells everyone, ending with PokerRefreshTable.
        /// </summary>
        protected bool OnTableState(string command, ISmartFoxPacket packet)
        {
            // Captured before the snapshot overwrites userSeat, so FireTableStateEvents can tell
            // whether the user's seat moved.
            int previousUserSeat = table.userSeat;
            if (!ApplyTableState(command, packet))
            {
                // A wrong packet type changes nothing and fires no event.
                return false;
            }
            FireTableStateEvents(previousUserSeat);
            return true;
        }

        /// <summary>
        /// Fills the model from the table state and raises TableStateReceived, while the machine
        /// is still in the state that took the packet.
        /// </summary>
        protected bool ApplyTableState(string command, ISmartFoxPacket packet)
        {
            TableResponse response = packet as TableResponse;
            if (response == null)
            {
                // A TableStateCommand carrying some other packet type is logged and refused
                // instead of being applied.
                Singleton<Log>.instance.Error("TableState.ApplyTableState: wrong packet for command={0}", command);
                return false;
            }

            // The snapshot is built with the user's zid and the table config, applied to the
            // model, and only then passed to TableStateReceived, so subscribers see a model that
            // already holds it.
            PokerTableData tableData = new PokerTableData(response, UserZid(), table.config);
            table.ApplyTableData(tableData);
            RaiseTableStateReceived(tableData);
            return true;
        }

        protected void FireTableStateEvents(int previousUserSeat)
        {
            // Raised only when the seat really changed and the user is still seated. Example:
            // previous NoSeat and new 4 raises it with 4; previous 4 and new 4 does not; previous
            // 4 and new NoSeat does not either.
            if (table.userSeat != previousUserSeat && table.userSeat != PokerTableModel.NoSeat)
            {
                RaiseUserSeatChanged(table.userSeat);
            }
            // Fixed order: RefreshTable, TableStateUpdated, PotsUpdated, then TurnChanged, all
            // reading the model that ApplyTableState has just filled.
            Fire(FSMEvents.RefreshTable);
            Fire(FSMEvents.TableStateUpdated);
            FirePotUpdated();
            FireTurnChanged();
        }

        private bool OnSitJoined(string command, ISmartFoxPacket packet)
        {
            SitJoined sitJoined = packet as SitJoined;
            if (sitJoined == null)
            {
                return false;
            }

            PlayerData player = new PlayerData(sitJoined);
            // SeatPlayer returning false is logged as a seat outside the table; then no event is
            // raised and the packet counts as not handled.
            if (!table.SeatPlayer(player))
            {
                Singleton<Log>.instance.Error("TableState.OnSitJoined: seat={0} outside the table of {1} seats", sitJoined.seat, table.numberOfSeats);
                return false;
            }

            if (PlayerJoinedTable != null)
            {
                PlayerJoinedTable(sitJoined);
            }

            // The user's own sit raises UserSeatChanged and then UserSit; anyone else's sit raises
            // PlayerSit.
            if (player.IsUser())
            {
                RaiseUserSeatChanged(player.seatNumber);
                Fire(FSMEvents.UserSit, SeatNumberKey, player.seatNumber);
            }
            else
            {
                Fire(FSMEvents.PlayerSit, SeatNumberKey, player.seatNumber);
                // SitTaken fires only while the user is not seated and this join took the last
                // free seat; for example, a six-seat table with five seats taken before this
                // packet.
                if (!table.isUserSeated && !table.HasFreeSeat() && SitTaken != null)
                {
                    SitTaken(player.seatNumber);
                }
            }
            return true;
        }

        private bool OnStoodUp(string command, ISmartFoxPacket packet)
        {
            StoodUp stoodUp = packet as StoodUp;
            if (stoodUp == null)
            {
                return false;
            }

            // Decided before RemovePlayer changes the model, so the user's stand is recognised
            // from the seat the user held when the packet arrived.
            bool wasUser = stoodUp.seatNumber == table.userSeat;
            PlayerData player = table.RemovePlayer(stoodUp.seatNumber);
            if (player == null)
            {
                // No player on that seat: nothing is raised and the packet is reported as not
                // handled.
                return false;
            }

            if (PlayerStoodUp != null)
            {
                PlayerStoodUp(player);
            }

            Fire(wasUser ? FSMEvents.UserStand : FSMEvents.PlayerStand, SeatNumberKey, stoodUp.seatNumber);
            // The turn is sent again after the removal, with seatWithAction and turnTimeout read
            // from the changed model.
            FireTurnChanged();
            return true;
        }

        private bool OnAllInWar(string command, ISmartFoxPacket packet)
        {
            AllInWar allInWar = packet as AllInWar;
            if (allInWar == null)
            {
                return false;
            }
            // Every hand in the packet has its hole cards revealed on the model, and a single
            // RefreshTable follows after all of them.
            foreach (AllInWar.Hand hand in allInWar.hands)
            {
                table.RevealHoleCards(hand.seatNumber, hand.holeCards);
            }
            Fire(FSMEvents.RefreshTable);
            return true;
        }

        private bool OnAutoChips(string command, ISmartFoxPacket packet)
        {
            AutoChips autoChips = packet as AutoChips;
            if (autoChips == null)
            {
                return false;
            }
            // Adds the amount to the stack on that seat, then sends the resulting stack as
            // PlayerChips, or 0 when the seat is empty.
            table.AddChipsToPlayer(autoChips.seatNumber, autoChips.amount);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("PlayerChips", table.GetPlayerBySeat(autoChips.seatNumber) == null ? 0L : table.GetPlayerBySeat(autoChips.seatNumber).tableStack);
            // The event name is written out here rather than taken from FSMEvents, so listeners
            // must match this exact string.
            tableStateMachine.FireSelectIntEvent("PokerOnPlayerChipsUpdated", SeatNumberKey, autoChips.seatNumber, new CheckableDictionary(data));
            return true;
        }

        private bool OnBuyInError(string command, ISmartFoxPacket packet)
        {
            Wellezo.Casino.Platform.SmartFox.Packets.Response.BuyInError buyInError = packet as Wellezo.Casino.Platform.SmartFox.Packets.Response.BuyInError;
            if (buyInError == null)
            {
                return false;
            }
            // Only the static event reports the error, with the amount the server says is
            // available; the model is untouched and no state-machine event fires.
            if (BuyInError != null)
            {
                BuyInError(buyInError.availableAmount);
            }
            return true;
        }

        private bool OnBlindsChange(string command, ISmartFoxPacket packet)
        {
            BlindsChange blindsChange = packet as BlindsChange;
            if (blindsChange == null)
            {
                return false;
            }
            table.ChangeBlinds(blindsChange.newBigBlind);
            Fire(FSMEvents.RefreshTable);
            return true;
        }

        private bool OnBoughtGift(string command, ISmartFoxPacket packet)
        {
            Wellezo.Casino.Platform.SmartFox.Packets.Response.BoughtGift boughtGift = packet as Wellezo.Casino.Platform.SmartFox.Packets.Response.BoughtGift;
            if (boughtGift == null)
            {
                return false;
            }
            // The gift is stored on the receiver only when that seat is occupied, but BoughtGift
            // is raised either way with the seats exactly as the packet gives them.
            PlayerData receiver = table.GetPlayerBySeat(boughtGift.toSit);
            if (receiver != null)
            {
                receiver.SetGift(boughtGift.giftId);
            }
            if (BoughtGift != null)
            {
                BoughtGift(boughtGift.fromSit, boughtGift.toSit, boughtGift.giftId);
            }
            return true;
        }

        private bool OnUserLevelledUp(string command, ISmartFoxPacket packet)
        {
            Wellezo.Casino.Platform.SmartFox.Packets.Response.UserLevelledUp levelledUp = packet as Wellezo.Casino.Platform.SmartFox.Packets.Response.UserLevelledUp;
            if (levelledUp == null)
            {
                return false;
            }

            int level = levelledUp.level;
            // The seat is found by zid, and a zid not at this table gives NoSeat; the same data
            // goes to OnUserLeveledUp or to OnLeveledUp.
            PlayerData player = table.GetPlayerByZid(levelledUp.zid);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(LeveledUpKey, level);
            data.Add(SeatNumberKey, player == null ? PokerTableModel.NoSeat : player.seatNumber);

            // Plain string equality: while UserZid() is null, only a packet whose zid is also null
            // counts as the user's own level up.
            if (levelledUp.zid == UserZid())
            {
                if (UserLevelledUp != null)
                {
                    UserLevelledUp(level);
                }
                // For the user, the static UserLevelledUp is raised first, then the state-machine
                // event.
                Fire(FSMEvents.OnUserLeveledUp, data);
            }
            else
            {
                Fire(FSMEvents.OnLeveledUp, data);
            }
            return true;
        }

        private bool OnMasteryLevelUpdate(string command, ISmartFoxPacket packet)
        {
            CompetitionEventsMasteryLevelUpdate update = packet as CompetitionEventsMasteryLevelUpdate;
            if (update == null)
            {
                return false;
            }
            // The mastery progress goes straight into the model, and only TableStateUpdated tells
            // listeners about it.
            table.ApplyEventProgress(update.hasLeveledUp, update.masteryLevel, update.progress, update.progressMax);
            Fire(FSMEvents.TableStateUpdated);
            return true;
        }

        private bool OnMttStateUpdate(string command, ISmartFoxPacket packet)
        {
            MttStateUpdate update = packet as MttStateUpdate;
            if (update == null)
            {
                return false;
            }
            // The tournament state is stored on the model, and listeners learn of it only through
            // TableStateUpdated.
            table.SetMttState(update.mtt, update.tournamentState);
            Fire(FSMEvents.TableStateUpdated);
            return true;
        }

        private bool OnSeatingArrangementsUpdated(string command, ISmartFoxPacket packet)
        {
            // The packet's content is never read; any packet for this command fires
            // SeatingArrangementsBalanced and counts as handled.
            Fire(FSMEvents.SeatingArrangementsBalanced);
            return true;
        }

        private bool OnTournamentResult(string command, ISmartFoxPacket packet)
        {
            TournamentResult result = packet as TournamentResult;
            if (result == null)
            {
                return false;
            }
            // The model holds the result before TournamentOver and TableStateUpdated are raised,
            // so their listeners find it already applied.
            table.ApplyTournamentResult(result.place, result.chipsWon, result.experienceEarned);
            if (TournamentOver != null)
            {
                TournamentOver(result.place, result.chipsWon, result.experienceEarned);
            }
            Fire(FSMEvents.TableStateUpdated);
            return true;
        }

        /// <summary>
        /// The tip leaves the player's stack and flies to the dealer.
        /// </summary>
        private bool OnDealerTipped(string command, ISmartFoxPacket packet)
        {
            DealerTipped tipped = packet as DealerTipped;
            if (tipped == null)
            {
                return false;
            }
            // With nobody on the tipping seat the stack is left alone, yet DealerTipped still
            // fires with the seat and amount; with a player, a stack of 1000 and a tip of 50 leave
            // 950.
            PlayerData tipper = table.GetPlayerBySeat(tipped.seatNumber);
            if (tipper != null)
            {
                table.UpdatePlayerStack(tipped.seatNumber, tipper.tableStack - tipped.amount);
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(SeatNumberKey, tipped.seatNumber);
            data.Add(TipAmountKey, tipped.amount);
            Fire(FSMEvents.DealerTipped, data);
            return true;
        }

        #endregion
    }
}
