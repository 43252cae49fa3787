using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FacebookAppId;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.Config;
using Wellezo.Poker.Auth;
using Xunit;
using Request = Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Response = Wellezo.Casino.Platform.SmartFox.Packets.Response;
using StandIn = global::GameServer;

namespace Tests.GameServer
{
    /// <summary>
    /// The start, login and table jobs against the game server stand-in: the client's own
    /// features, requests, session and packet classes; the stand-in's answers.
    /// </summary>
    public class GameServerTests : GameServerTestBase
    {
        private const string Zone = "TexasHoldemUp";

        /// <summary>
        /// J02: the pre-auth config gives the anonymous id sent on later requests, the levers go
        /// into the configuration and the Facebook app id feature takes the server's ids when the
        /// active server is set.
        /// </summary>
        [Fact]
        public void StartConfigurationComesFromTheServer()
        {
            int ready = 0;
            UserData.anonymousId = null;
            // The feature switches that AppConfig's featureLevers turns on in the app.
            CasinoApp.instance.levers.Set(PreAuthAppConfig.Name, true);
            CasinoApp.instance.levers.Set(FacebookAppIdFeature.Name, true);
            CasinoApp.instance.features.Request<PreAuthAppConfig>(f => ready++);
            CasinoApp.instance.features.Request<GetLevers>(f => ready++);
            FacebookAppIdFeature appIdFeature = null;
            CasinoApp.instance.features.Request<FacebookAppIdFeature>(f =>
            {
                appIdFeature = f;
                ready++;
            });
            RunFramesUntil(() => ready == 3);
            // The app id is asked for whenever the active server changes (J85).
            ServerConfig.activeServer = ServerConfig.activeServer;
            RunFramesUntil(() => appIdFeature.appId == StandIn.Web.AjaxService.FacebookAppId);

            Assert.NotNull(UserData.anonymousId);
            Assert.NotEqual("1", UserData.anonymousId.zLiveId);
            Assert.Equal("ServerDriven", CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.heartbeatType", null));
            Assert.Equal(StandIn.Web.AjaxService.GameId, appIdFeature.gameId);
        }

        /// <summary>
        /// J04 and J11: a guest logs in over EP; the game server takes the login answer's
        /// credentials (logOK with the player's chips), puts the player in the lobby (joinOK with
        /// the lobby's statsUrl) and answers getUserInfo; a wrong password gets logKO.
        /// </summary>
        [Fact]
        public void GuestLogsInToTheGameServerAndReachesTheLobby()
        {
            PokerUserData data = LogInWebGuest();
            Assert.Equal(StandIn.GameState.StartingChips, data.totalChips);

            Packets packets = new Packets();
            SmartfoxSession session = Connect(packets, data.sfxZid, data.sfxHash);
            RunFramesUntil(() => packets.Has("logOK") && packets.Has("joinOK") );
            Response.LogOk logOk = packets.Get<Response.LogOk>("logOK");
            Assert.Equal(data.sfxZid, logOk.zid);
            Assert.Equal(StandIn.GameState.StartingChips, logOk.points);
            Assert.Equal(Response.LogOk.RejoinRoomNone, logOk.rejoinRoom);
            Response.JoinOk lobby = packets.Get<Response.JoinOk>("joinOK");
            Assert.True(lobby.isJoiningLobby);
            Assert.Equal(1, lobby.roomId);

            session.SendMessage(new Request.UserInfo());
            RunFramesUntil(() => packets.Has("userInfo"));
            Response.UserInfo userInfo = packets.Get<Response.UserInfo>("userInfo");
            Assert.Equal(1, userInfo.level);
            Assert.Equal(StandIn.GameState.StartingGold, userInfo.casinoGold);

            Packets refused = new Packets();
            Connect(refused, data.sfxZid, "not-the-hash");
            RunFramesUntil(() => refused.Has("logKO"));
            Assert.Equal(Response.LogKo.LogKoError.WrongPassword, refused.Get<Response.LogKo>("logKO").errorType);
        }

        /// <summary>
        /// J20, J26, J27 and J29: findRoom names a table of the stakes asked for, superJoin joins
        /// it (joinOK and tableState), sit takes a seat with the buy-in off the bankroll, a hand is
        /// dealt and the player's call is played back to the table.
        /// </summary>
        [Fact]
        public void PlayerFindsATableSitsAndCallsAHand()
        {
            PokerUserData data = LogInWebGuest();
            Packets packets = new Packets();
            SmartfoxSession session = Connect(packets, data.sfxZid, data.sfxHash);
            RunFramesUntil(() => packets.Has("joinOK"));

            Request.FindRoom find = new Request.FindRoom();
            find.maxPlayers = 5;
            find.smallBlind = 50;
            find.bigBlind = 100;
            session.SendMessage(find);
            RunFramesUntil(() => packets.Has("findRoom"));
            Response.FindRoom found = packets.Get<Response.FindRoom>("findRoom");
            Assert.Equal(100L, found.bigBlind);
            Assert.Equal(5, found.maximumPlayers);

            packets.Clear();
            Request.SuperJoin join = new Request.SuperJoin();
            join.roomToJoin = found.roomIdToJoin;
            session.SendMessage(join);
            RunFramesUntil(() => packets.Has("joinOK") && packets.Has("tableState"));
            Response.JoinOk table = packets.Get<Response.JoinOk>("joinOK");
            Assert.False(table.isJoiningLobby);
            Assert.Equal(found.roomIdToJoin, table.roomId);
            Assert.Empty(packets.Get<Response.TableResponse>("tableState").players);

            Request.Sit sit = new Request.Sit();
            sit.seatNumber = -1;
            sit.buyInAmount = 5000;
            session.SendMessage(sit);
            RunFramesUntil(() => packets.Has("dealHoles") && packets.Has("callOption"));
            Response.SitJoined seated = packets.GetAll<Response.SitJoined>("sitJoined").Find(s => s.zid == data.sfxZid);
            Assert.Equal(5000L, seated.buyin);
            Response.DealHoleCards deal = packets.Get<Response.DealHoleCards>("dealHoles");
            Assert.Equal(seated.seat, deal.seatNumber);
            Assert.Equal(2, deal.seatsDealt.Count);
            Assert.NotEqual(Wellezo.Casino.Platform.Poker.Card.Suit.Unknown, deal.holeCards[0].suit);

            session.SendMessage(new Request.Call());
            RunFramesUntil(() => packets.GetAll<Response.Call>("call").Exists(c => c.seatNumber == seated.seat));
            Response.Call call = packets.GetAll<Response.Call>("call").Find(c => c.seatNumber == seated.seat);
            Assert.Equal(100L, call.betAmount);
            Assert.Equal(4900L, call.callingPlayerChipTotal);
        }

        private PokerUserData LogInWebGuest()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            User user = CasinoApp.instance.user;
            bool completed = false;
            int failedCode = 0;
            user.loginCompleted += u => completed = true;
            user.loginFailed += (u, code, result) => failedCode = code;
            user.LogIn();
            RunFramesUntil(() => completed || failedCode != 0);
            Assert.True(completed);
            return (PokerUserData)user.userData;
        }

        private SmartfoxSession Connect(Packets packets, string zid, string password)
        {
            SmartfoxSession session = new SmartfoxSession();
            session.AddGlobalResponseHandler(packets.Add);
            Login login = new Login();
            login.zid = zid;
            login.password = password;
            login.socialNetworkId = 24;
            login.protocolVersion = 14;
            session.LogIn(login, Zone);
            session.Connect("127.0.0.1", host.sfxPort);
            sessions.Add(session);
            return session;
        }

        private readonly List<SmartfoxSession> sessions = new List<SmartfoxSession>();

        public override void Dispose()
        {
            foreach (SmartfoxSession session in sessions)
            {
                session.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// The packets a session parsed, by command.
        /// </summary>
        private class Packets
        {
            private readonly List<KeyValuePair<string, ISmartFoxPacket>> received = new List<KeyValuePair<string, ISmartFoxPacket>>();

            public void Add(string command, ISmartFoxPacket packet)
            {
                received.Add(new KeyValuePair<string, ISmartFoxPacket>(command, packet));
            }

            public bool Has(string command)
            {
                return received.Exists(p => p.Key == command);
            }

            public T Get<T>(string command) where T : class, ISmartFoxPacket
            {
                return received.FindLast(p => p.Key == command).Value as T;
            }

            public List<T> GetAll<T>(string command) where T : class, ISmartFoxPacket
            {
                return received.FindAll(p => p.Key == command).ConvertAll(p => p.Value as T);
            }

            public void Clear()
            {
                received.Clear();
            }
        }
    }
}
