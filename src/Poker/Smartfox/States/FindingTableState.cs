/*
 * Drives one table search from start to finish: the constructor picks the path, OnEnter registers
 * the server answer handlers and asks for PokerTableFeature, then begins a search, joins a named
 * table, or finishes a join it was given. If the request needs another server, the session moves
 * there, and Execute resumes once LoggedIn arrives. FindRoom leads to a SuperJoin, and a JoinOk
 * ends in CompleteJoin. Any failure packet or bad request data ends in Fail. The flags
 * isWaitingForLogin, isJoining and isDone, and pendingJoin, are shared by all handlers so that
 * late or duplicate packets are ignored and a join that arrives before the feature is ready is
 * held until it is.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Table;
using RequestFindRoom = Wellezo.Casino.Platform.SmartFox.Packets.Request.FindRoom;
using SuperJoin = Wellezo.Casino.Platform.SmartFox.Packets.Request.SuperJoin;
using HyperFindMttRoomV2 = Wellezo.Casino.Platform.SmartFox.Packets.Request.HyperFindMttRoomV2;

namespace Wellezo.Poker.Smartfox.States
{
    /// <summary>
    /// State of the poker session while it looks for a table: LobbyState hands it every table
    /// request (Play Now, find, find and buy, sit and go, shootout, jump, MTT, live join), a
    /// server-named table (hyperJoin) or a table join the server made (joinOK). It moves the
    /// session to the right kind of server when needed, asks for a room, joins it, sets the table
    /// up (PokerTableFeature.SetUpTable) and fires JoinNormal or JoinJump; a failure fires
    /// FindTableFailure. Either way the session goes back to LobbyState.
    /// </summary>
    public class FindingTableState : State, IStateEventHandler
    {
        /// <summary>
        /// Log channel name; Fail writes its message here.
        /// </summary>
        public const string Channel = "FindingTableState";

        /// <summary>
        /// Key of the failure text in the FindTableFailure data, next to the request's event name.
        /// </summary>
        public const string FailureReasonKey = "reason";

        public const string DefaultFailureReason = "findtable.failed.body";

        /// <summary>
        /// Poker state machine event of the player's request. It is null in the hyperJoin and
        /// joinOk constructors, so every switch on it falls through to its default case there.
        /// </summary>
        private readonly string requestEvent;
        private readonly CheckableDictionary requestData;
        private readonly HyperJoin hyperJoin;
        private readonly JoinOk completedJoin;

        /// <summary>
        /// Answer to the FindRoom request, kept so BuildTableData can fall back on its seats,
        /// blinds and buy-ins when the join answer leaves them at zero.
        /// </summary>
        private FindRoom foundRoom;
        /// <summary>
        /// Set just before the session is moved to another server; Execute ignores LoggedIn unless
        /// it is set, and clears it so the search resumes only once.
        /// </summary>
        private bool isWaitingForLogin;
        /// <summary>
        /// Set when a SuperJoin is sent; after that, OnHyperJoin ignores further HyperJoin packets
        /// so a second join is not started.
        /// </summary>
        private bool isJoining;
        /// <summary>
        /// Set by CompleteJoin and Fail; every server answer handler returns early once it is set,
        /// so an outcome is reached at most once.
        /// </summary>
        private bool isDone;
        /// <summary>
        /// A JoinOk that must wait for PokerTableFeature; OnTableFeatureReady finishes it. While it
        /// is set, OnEnter starts no search.
        /// </summary>
        private JoinOk pendingJoin;
        /// <summary>
        /// Starts as an empty cancelable so OnExit can call Cancel even if OnEnter returned before
        /// requesting the feature.
        /// </summary>
        private ICancelable tableFeatureRequest = EmptyCancelable.Instance;

        /// <summary>
        /// A table request of the player: eventKey is the poker state machine event and eventData
        /// its data (a CheckableDictionary, or nothing for Play Now).
        /// </summary>
        public FindingTableState(LobbyState lobbyState, string eventKey, object eventData)
        {
            // Kept so Execute, SendSearch, BuildTableData and GameTypeFor can branch on which
            // request started the search.
            requestEvent = eventKey;
            // Data of any other type becomes null here, which every reader handles as no request
            // data.
            requestData = eventData as CheckableDictionary;
        }

        /// <summary>
        /// The server named the table to join (rejoin after login, or an MTT seat).
        /// </summary>
        public FindingTableState(LobbyState lobbyState, HyperJoin hyperJoin)
        {
            // Its server and room are joined in OnEnter; Execute reads the room again after a
            // server move.
            this.hyperJoin = hyperJoin;
        }

        /// <summary>
        /// A table was joined without a search of this client's: the join is set up as it is.
        /// </summary>
        public FindingTableState(JoinOk joinOk, bool isJoinComplete)
        {
            // A complete join goes straight to CompleteJoin in OnEnter. Otherwise the join waits
            // in pendingJoin until the table feature is ready, and no search is started.
            completedJoin = isJoinComplete ? joinOk : null;
            pendingJoin = isJoinComplete ? null : joinOk;
        }

        public override string name
        {
            get { return PokerStateMachine.FindingTable; }
        }

        public string requestEventName
        {
            get { return requestEvent; }
        }

        private PokerSession session
        {
            get
            {
                // Each read looks up the active session again and, as a side effect, points
                // parentStateMachine at that session's state machine, or at null when no poker
                // session is active.
                PokerSession s = SmartfoxConnectionManager.instance.activeSession as PokerSession;
                parentStateMachine = s == null ? null : s.stateMachine;
                return s;
            }
        }

        public override void OnEnter()
        {
            // Reading session here also sets parentStateMachine before AddEventHandler is called
            // below.
            PokerSession s = session;
            if (s == null)
            {
                Singleton<Log>.instance.Error("FindingTableState entered without an active poker session");
                return;
            }

            // The LoggedIn handler lets Execute resume after a server move.
            AddEventHandler(PokerStateMachine.LoggedIn, this);
            s.AddResponseHandler(FindRoom.Command, OnFindRoom);
            s.AddResponseHandler(FindRoomFailure.Command, OnFindRoomFailure);
            s.AddResponseHandler(JoinOk.Command, OnJoinOk);
            s.AddResponseHandler(JoinKo.Command, OnJoinKo);
            s.AddResponseHandler(HyperJoin.Command, OnHyperJoin);

            // The table feature must be there the moment the join is confirmed, or the first table
            // state would find no table to fill.
            tableFeatureRequest = CasinoApp.instance.features.Request<PokerTableFeature>(OnTableFeatureReady);

            // The order decides the path: a finished join first, then a server-named table, then a
            // fresh search. A pending join does nothing here and is completed by
            // OnTableFeatureReady.
            if (completedJoin != null)
            {
                CompleteJoin(completedJoin);
            }
            else if (hyperJoin != null)
            {
                JoinNamedTable(hyperJoin.server, hyperJoin.room);
            }
            else if (pendingJoin == null)
            {
                StartSearch();
            }
        }

        public override void OnExit()
        {
            // Every handler added in OnEnter is removed here, so answers that arrive after the
            // state is left reach none of this state's methods.
            RemoveEventHandler(PokerStateMachine.LoggedIn, this);
            PokerSession s = session;
            if (s != null)
            {
                s.RemoveResponseHandler(FindRoom.Command, OnFindRoom);
                s.RemoveResponseHandler(FindRoomFailure.Command, OnFindRoomFailure);
                s.RemoveResponseHandler(JoinOk.Command, OnJoinOk);
                s.RemoveResponseHandler(JoinKo.Command, OnJoinKo);
                s.RemoveResponseHandler(HyperJoin.Command, OnHyperJoin);
            }
            // Cancels the feature request so OnTableFeatureReady cannot run after the state is
            // left.
            tableFeatureRequest.Cancel();
        }

        /// <summary>
        /// The session logged in again after it moved to another server: the search goes on there.
        /// </summary>
        public void Execute(State requestingState, string eventKey, object eventData)
        {
            // Only the first LoggedIn after a server move counts; a LoggedIn at any other time is
            // ignored.
            if (eventKey != PokerStateMachine.LoggedIn || !isWaitingForLogin)
            {
                return;
            }
            isWaitingForLogin = false;
            if (hyperJoin != null)
            {
                // JoinNamedTable has already checked that room is not null before the move, so
                // Value is safe to read here.
                SendJoin(hyperJoin.room.Value);
            }
            else if (requestEvent == PokerStateMachine.LiveJoinRoom)
            {
                // Same room lookup and default as in StartSearch; the server move is already done,
                // so only the join is left.
                SendJoin(requestData.GetInt(PokerStateMachine.RoomIdKey, PokerSession.LobbyRoomId));
            }
            else
            {
                SendSearch();
            }
        }

        #region Searching

        /// <summary>
        /// Decides whether the request can be searched on the current server or whether the session
        /// must first move, in which case Execute sends the search after the next login.
        /// </summary>
        private void StartSearch()
        {
            PokerSession s = session;
            switch (requestEvent)
            {
                case PokerStateMachine.LiveJoinRoom:
                    if (requestData == null)
                    {
                        // Fail uses this text as the reason, so the FindTableFailure data carries
                        // it in place of the default reason key.
                        Fail("FindingTableState: live join without data");
                        return;
                    }
                    // A missing server id falls back to the current server, so only the room is
                    // joined; a missing room id falls back to the lobby room id.
                    JoinNamedTable(requestData.GetInt(PokerStateMachine.ServerIdKey, s.currentServerId), requestData.GetInt(PokerStateMachine.RoomIdKey, PokerSession.LobbyRoomId));
                    return;

                case PokerStateMachine.FindShootout:
                    if (!IsOnServerType(ServerInformation.ServerType.Shootout))
                    {
                        isWaitingForLogin = true;
                        // The shootout round chooses the server. It defaults to 1 when the request
                        // has no data or no round.
                        s.ConnectToShootoutServer(requestData == null ? 1 : requestData.GetInt(PokerStateMachine.RoundKey, 1));
                        return;
                    }
                    break;

                default:
                    ServerInformation.ServerType needed = ServerTypeForRequest(requestEvent);
                    // The session moves only when the current server's information is known. If it
                    // is not, the search is sent on the current server.
                    if (!IsOnServerType(needed) && s.GetServerInformation(s.currentServerId) != null)
                    {
                        isWaitingForLogin = true;
                        s.ConnectToServer(needed);
                        return;
                    }
                    break;
            }
            SendSearch();
        }

        /// <summary>
        /// Plain finds, Play Now, find and buy and jump all map to Normal, which IsOnServerType
        /// treats as any hold'em server.
        /// </summary>
        private static ServerInformation.ServerType ServerTypeForRequest(string eventKey)
        {
            switch (eventKey)
            {
                case PokerStateMachine.FindSitNGo:
                    return ServerInformation.ServerType.SitNGo;
                case PokerStateMachine.FindShootout:
                    return ServerInformation.ServerType.Shootout;
                case PokerStateMachine.FindMtt:
                    return ServerInformation.ServerType.Mtt;
                default:
                    return ServerInformation.ServerType.Normal;
            }
        }

        /// <summary>
        /// Hold'em servers are reported as Normal or Holdem.
        /// </summary>
        private bool IsOnServerType(ServerInformation.ServerType type)
        {
            // An unknown current server counts as a match, so no move is made.
            ServerInformation current = session.currentServer;
            if (current == null)
            {
                return true;
            }
            // Example: a Normal request on a server reported as Holdem returns true; an Mtt
            // request must match Mtt exactly.
            return IsHoldem(type) ? IsHoldem(current.serverType) : current.serverType == type;
        }

        private static bool IsHoldem(ServerInformation.ServerType type)
        {
            // All three hold'em spellings are treated as the same server type.
            return type == ServerInformation.ServerType.Normal || type == ServerInformation.ServerType.Holdem || type == ServerInformation.ServerType.HOLDEM;
        }

        private void SendSearch()
        {
            PokerSession s = session;
            // An MTT search is sent as a HyperFindMttRoomV2 by group id instead of a FindRoom
            // request.
            if (requestEvent == PokerStateMachine.FindMtt)
            {
                int groupId;
                string mttId = requestData == null ? null : requestData.GetString(PokerStateMachine.MttId, null);
                // The MTT id comes as a string. For example, "42" gives group 42, while a missing
                // or non-numeric id fails with the default reason before anything is sent.
                if (!int.TryParse(mttId, out groupId))
                {
                    Fail(DefaultFailureReason);
                    return;
                }
                HyperFindMttRoomV2 findMtt = new HyperFindMttRoomV2();
                findMtt.groupId = groupId;
                s.SendMessage(findMtt);
                return;
            }

            RequestFindRoom request = new RequestFindRoom();
            // FindRoom and FindAndBuy set neither flag nor table type, so the request's own
            // defaults are sent.
            switch (requestEvent)
            {
                case PokerStateMachine.PlayNow:
                    request.playNow = true;
                    break;
                case PokerStateMachine.FindJump:
                    request.tableType = RequestFindRoom.JumpType;
                    break;
                case PokerStateMachine.FindSitNGo:
                    request.tableType = RequestFindRoom.SitNGoType;
                    break;
                case PokerStateMachine.FindShootout:
                    request.tableType = RequestFindRoom.ShootoutType;
                    break;
            }

            // Play Now has no data, so only its playNow flag is sent.
            if (requestData != null)
            {
                request.maxPlayers = requestData.GetInt(PokerStateMachine.MaxPlayersKey, 0);
                request.smallBlind = requestData.GetLong(PokerStateMachine.SmallBlindKey, 0L);
                request.bigBlind = requestData.GetLong(PokerStateMachine.BigBlindKey, 0L);
                request.speed = requestData.GetString(PokerStateMachine.SpeedKey, null);
                request.buyIn = requestData.GetLong(PokerStateMachine.BuyInKey, 0L);
                // Round and shootout id are set only when the request carries them; otherwise the
                // request keeps its own values.
                if (requestData.Contains(PokerStateMachine.RoundKey))
                {
                    request.round = requestData.GetInt(PokerStateMachine.RoundKey, 1);
                }
                if (requestData.Contains(PokerStateMachine.ShootoutConfigIdKey))
                {
                    request.shootoutId = requestData.GetInt(PokerStateMachine.ShootoutConfigIdKey, 0);
                }
                SubGameConfig subGame = requestData.GetObject(PokerStateMachine.SubGameConfigKey) as SubGameConfig;
                if (subGame != null)
                {
                    // The sub-game mode is sent as its enum name.
                    request.subGameMode = subGame.subGameMode.ToString();
                    request.subGameId = subGame.gameId;
                }
            }
            s.SendMessage(request);
        }

        /// <summary>
        /// A table named by server and room: joined at once on this server, after a move to the
        /// other server otherwise.
        /// </summary>
        private void JoinNamedTable(int? serverId, int? roomId)
        {
            // Without a room nothing can be joined, so the search fails with the default reason.
            if (roomId == null)
            {
                Fail(DefaultFailureReason);
                return;
            }

            PokerSession s = session;
            // A move happens only to a different server whose information is known. An unknown
            // server id joins the room on the current server.
            if (serverId != null && serverId.Value != s.currentServerId && s.GetServerInformation(serverId.Value) != null)
            {
                isWaitingForLogin = true;
                s.ConnectToServer(serverId.Value);
                return;
            }
            SendJoin(roomId.Value);
        }

        private void SendJoin(int roomId)
        {
            // Set before sending so a HyperJoin that arrives now is ignored.
            isJoining = true;
            SuperJoin join = new SuperJoin();
            join.roomToJoin = roomId;
            session.SendMessage(join);
        }

        #endregion

        #region Server answers

        private void OnFindRoom(string commandName, ISmartFoxPacket packet)
        {
            // The cast guards against a packet of another type under the same command name.
            FindRoom room = packet as FindRoom;
            if (room == null || isDone)
            {
                return;
            }
            // Kept for the fallback values in BuildTableData.
            foundRoom = room;
            SendJoin(room.roomIdToJoin);
        }

        private void OnFindRoomFailure(string commandName, ISmartFoxPacket packet)
        {
            FindRoomFailure failure = packet as FindRoomFailure;
            if (failure == null || isDone)
            {
                return;
            }
            // An empty server reason is replaced by the default reason.
            Fail(string.IsNullOrEmpty(failure.failureReason) ? DefaultFailureReason : failure.failureReason);
        }

        private void OnHyperJoin(string commandName, ISmartFoxPacket packet)
        {
            HyperJoin named = packet as HyperJoin;
            // A HyperJoin that arrives after a join was sent, or after the outcome, is ignored.
            if (named == null || isDone || isJoining)
            {
                return;
            }
            // The server found no table for the request, which ends the search.
            if (!named.roomFound)
            {
                Fail(DefaultFailureReason);
                return;
            }
            // May cause a server move, after which Execute sends the join.
            JoinNamedTable(named.server, named.room);
        }

        private void OnJoinOk(string commandName, ISmartFoxPacket packet)
        {
            JoinOk joinOk = packet as JoinOk;
            // A join of the lobby on the way (after a server move) is not the table.
            if (joinOk == null || joinOk.isJoiningLobby || isDone)
            {
                return;
            }
            CompleteJoin(joinOk);
        }

        private void OnJoinKo(string commandName, ISmartFoxPacket packet)
        {
            JoinKo joinKo = packet as JoinKo;
            if (joinKo == null || isDone)
            {
                return;
            }
            // An empty error message is replaced by the default reason.
            Fail(string.IsNullOrEmpty(joinKo.errorMessage) ? DefaultFailureReason : joinKo.errorMessage);
        }

        #endregion

        #region Outcome

        private void OnTableFeatureReady(PokerTableFeature feature)
        {
            // Runs only when a join arrived before the feature was ready and no outcome has been
            // reached since.
            if (pendingJoin != null && !isDone)
            {
                JoinOk join = pendingJoin;
                // Cleared first; if the feature is still not cached, CompleteJoin sets it again.
                pendingJoin = null;
                CompleteJoin(join);
            }
        }

        /// <summary>
        /// The table is joined: it is set up with its settings and the join is announced
        /// (JoinJump for jump tables, JoinNormal otherwise).
        /// </summary>
        private void CompleteJoin(JoinOk joinOk)
        {
            // Only the cached feature is used, so a join that arrives before the feature is ready
            // is held back instead of being set up.
            PokerTableFeature feature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (feature == null)
            {
                // Finished once the feature is ready (OnTableFeatureReady).
                pendingJoin = joinOk;
                return;
            }

            // Set before the table is set up, so packets arriving during setup are ignored by the
            // handlers.
            isDone = true;
            CheckableDictionary tableData = BuildTableData(joinOk);
            feature.isCreatedByReconnect = Singleton<PokerRouter>.instance.isReconnectInProgress;
            feature.SetUpTable(tableData);

            // The game type is read back from the data just built, so the event choice matches
            // what SetUpTable received; an unparsable value counts as Challenge.
            TableConfiguration.GameType gameType = TableConfiguration.ParseGameType(tableData.GetString(TableConfiguration.GameTypeKey, null), TableConfiguration.GameType.Challenge);
            PokerStateMachine machine = session.stateMachine;
            // The state change is requested before the event is sent.
            machine.RequestState(new Wellezo.Casino.Platform.Feature.AtTableState());
            machine.SendEvent(gameType == TableConfiguration.GameType.Jump ? PokerStateMachine.JoinedJumpTable : PokerStateMachine.JoinedNormalTable, tableData);
        }

        private void Fail(string reason)
        {
            // Set first so any later server answer is ignored.
            isDone = true;
            Singleton<Log>.instance.Channel(Channel, "Finding a table failed, request={0}, reason={1}", requestEvent, reason);

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(PokerStateMachine.EventNameKey, requestEvent);
            data.Add(FailureReasonKey, reason);

            PokerSession s = session;
            // With no active session, the failure is only logged and no event is sent.
            if (s == null)
            {
                return;
            }
            PokerStateMachine machine = s.stateMachine;
            machine.RequestState(new LobbyState());
            machine.SendEvent(PokerStateMachine.FindTableFailure, new CheckableDictionary(data));
        }

        /// <summary>
        /// The table data that TableConfiguration reads (its key names): the join answer first,
        /// then the room found, then the request.
        /// </summary>
        private CheckableDictionary BuildTableData(JoinOk joinOk)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // Seat count precedence: join answer, then found room, then the request, then
            // DefaultNumberOfSeats. Example: join gives 0 and the found room gives 6, so 6 is
            // used; if the room also gives 0 and the request has no seat count, the default is
            // used.
            int maxPlayers = joinOk.maxPlayers > 0 ? joinOk.maxPlayers
                : (foundRoom != null && foundRoom.maximumPlayers > 0 ? foundRoom.maximumPlayers
                : (requestData == null ? TableConfiguration.DefaultNumberOfSeats : requestData.GetInt(PokerStateMachine.MaxPlayersKey, TableConfiguration.DefaultNumberOfSeats)));
            data.Add(TableConfiguration.NumberOfSeatsKey, maxPlayers);

            // Blinds and the maximum buy-in use the join answer, then the found room, then 0. The
            // request's blinds are not used here.
            long smallBlind = joinOk.smallBlind > 0 ? joinOk.smallBlind : (foundRoom == null ? 0L : foundRoom.smallBlind);
            long bigBlind = joinOk.bigBlind > 0 ? joinOk.bigBlind : (foundRoom == null ? 0L : foundRoom.bigBlind);
            data.Add(TableConfiguration.SmallBlindKey, smallBlind);
            data.Add(TableConfiguration.BigBlindKey, bigBlind);

            long maximumBuyIn = joinOk.maxBuyIn > 0 ? joinOk.maxBuyIn : (foundRoom == null ? 0L : foundRoom.maximumBuyIn);
            // Minimum buy-in goes join, found room, then the request's buy-in. A positive entry
            // fee overrides all of them. Example: join 0, room 0, request 500 and entry fee 1000
            // gives 1000.
            long minimumBuyIn = joinOk.minBuyIn > 0 ? joinOk.minBuyIn : (foundRoom != null && foundRoom.minimumBuyIn > 0 ? foundRoom.minimumBuyIn : (requestData == null ? 0L : requestData.GetLong(PokerStateMachine.BuyInKey, 0L)));
            if (joinOk.entryFee != null && joinOk.entryFee.Value > 0)
            {
                minimumBuyIn = joinOk.entryFee.Value;
            }
            data.Add(TableConfiguration.MaximumBuyInKey, maximumBuyIn);
            data.Add(TableConfiguration.MinimumBuyInKey, minimumBuyIn);

            ServerInformation current = session.currentServer;
            // An unknown server is recorded as Normal, which also drives the GameTypeFor fallback.
            ServerInformation.ServerType serverType = current == null ? ServerInformation.ServerType.Normal : current.serverType;
            data.Add(TableConfiguration.ServerTypeKey, serverType.ToString());
            data.Add(TableConfiguration.GameTypeKey, GameTypeFor(joinOk, serverType).ToString());

            // The turn time limit and the shootout round are added only when known; the join
            // answer's round takes precedence over the request's.
            if (joinOk.turnTimeout > 0)
            {
                data.Add(TableConfiguration.TimeLimitPerTurnKey, joinOk.turnTimeout);
            }
            if (joinOk.round != null)
            {
                data.Add(TableConfiguration.ShootoutRoundKey, joinOk.round.Value);
            }
            else if (requestData != null && requestData.Contains(PokerStateMachine.RoundKey))
            {
                data.Add(TableConfiguration.ShootoutRoundKey, requestData.GetInt(PokerStateMachine.RoundKey, 0));
            }

            if (requestData != null)
            {
                // Requested blinds are the player's request values, defaulting to the effective
                // blinds when the request lacks them or has no data at all.
                data.Add(TableConfiguration.RequestedSmallBlindKey, requestData.GetLong(PokerStateMachine.SmallBlindKey, smallBlind));
                data.Add(TableConfiguration.RequestedBigBlindKey, requestData.GetLong(PokerStateMachine.BigBlindKey, bigBlind));
            }
            else
            {
                data.Add(TableConfiguration.RequestedSmallBlindKey, smallBlind);
                data.Add(TableConfiguration.RequestedBigBlindKey, bigBlind);
            }

            // The player buys in on join for Find and Buy and Play Now, and for a live join only
            // when the request asks to buy in for the maximum.
            bool buyInOnJoin = requestEvent == PokerStateMachine.FindAndBuy || requestEvent == PokerStateMachine.PlayNow
                || (requestEvent == PokerStateMachine.LiveJoinRoom && requestData != null && requestData.GetBool(PokerStateMachine.BuyInForMaxKey, false));
            data.Add(TableConfiguration.BuyInOnJoinKey, buyInOnJoin);

            // Auto rebuy and auto top-off are added only when local storage is available;
            // otherwise the keys are left out.
            if (LocalStorage.IsInstanceValid())
            {
                data.Add(TableConfiguration.AutoRebuyKey, LocalStorage.instance.GetBoolForUser(TableSelectorConfig.AutoRebuyKey, false));
                data.Add(TableConfiguration.AutoTopOffKey, LocalStorage.instance.GetBoolForUser(TableSelectorConfig.AutoTopOffKey, false));
            }

            PokerUserData userData = session.GetUser();
            if (userData != null)
            {
                // The rake flag is added only when the session has user data.
                data.Add(TableConfiguration.RakeEnabledKey, userData.isRakeEnabled);
            }

            List<object> players = new List<object>();
            foreach (JoinOk.RoomUser user in joinOk.usersInRoom)
            {
                int chatId;
                Dictionary<string, object> player = new Dictionary<string, object>();
                player.Add(TableConfiguration.PlayerZidKey, user.zid);
                // The chat id is the numeric user id; a user id that does not parse as an integer
                // gets NoChatId.
                player.Add(TableConfiguration.PlayerChatIdKey, int.TryParse(user.userId, out chatId) ? chatId : Wellezo.Poker.Player.PlayerData.NoChatId);
                player.Add(TableConfiguration.PlayerNameKey, user.fullName);
                players.Add(player);
            }
            data.Add(TableConfiguration.PlayersKey, players);

            return new CheckableDictionary(data);
        }

        /// <summary>
        /// The kind of table from the request; for a join the server made, from the join answer
        /// and the server type.
        /// </summary>
        private TableConfiguration.GameType GameTypeFor(JoinOk joinOk, ServerInformation.ServerType serverType)
        {
            // The request event decides first. Live joins and the constructors that leave
            // requestEvent null fall through to the join answer.
            switch (requestEvent)
            {
                case PokerStateMachine.FindJump:
                    return TableConfiguration.GameType.Jump;
                case PokerStateMachine.FindMtt:
                    return TableConfiguration.GameType.Mtt;
                case PokerStateMachine.FindSitNGo:
                case PokerStateMachine.FindShootout:
                    return TableConfiguration.GameType.Tournament;
                case PokerStateMachine.PlayNow:
                case PokerStateMachine.FindRoom:
                case PokerStateMachine.FindAndBuy:
                    return TableConfiguration.GameType.Challenge;
            }

            TableConfiguration.GameType fallback;
            switch (serverType)
            {
                case ServerInformation.ServerType.Mtt:
                    fallback = TableConfiguration.GameType.Mtt;
                    break;
                case ServerInformation.ServerType.SitNGo:
                case ServerInformation.ServerType.Shootout:
                    fallback = TableConfiguration.GameType.Tournament;
                    break;
                default:
                    fallback = TableConfiguration.GameType.Challenge;
                    break;
            }
            // Example: with no request event, an Mtt server and an empty gameType, the result is
            // Mtt. A gameType the parser rejects also yields the fallback.
            return string.IsNullOrEmpty(joinOk.gameType) ? fallback : TableConfiguration.ParseGameType(joinOk.gameType, fallback);
        }

        #endregion
    }
}
