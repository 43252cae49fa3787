using System.Collections.Generic;
using Tests.GameServer;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// The social jobs against the game server stand-in: the player logs in as a guest the way the
    /// login screen does it (PokerRouter, then the web login, the levers and the SmartFox session
    /// into the lobby); other players are accounts of the stand-in, with a plain SmartFox session
    /// of their own where they must be online.
    /// </summary>
    public abstract class SocialTestBase : GameServerTestBase
    {
        private readonly List<SmartfoxSession> otherSessions = new List<SmartfoxSession>();

        protected SocialTestBase()
        {
            Singleton<PokerRouter>.Release();
            // DEBUG
            Log.instance.ErrorLog += (c, m, t) => System.IO.File.AppendAllText("/tmp/social-log.txt", "E " + m + "\n");
            Log.instance.WarningLog += (c, m, t) => System.IO.File.AppendAllText("/tmp/social-log.txt", "W " + m + "\n");
            Log.instance.ExceptionLog += (c, e, m) => System.IO.File.AppendAllText("/tmp/social-log.txt", "X " + m + " " + e + "\n");
            Log.instance.UnhandledExceptionLog += (c, e, m) => System.IO.File.AppendAllText("/tmp/social-log.txt", "U " + m + " " + e + "\n");
        }

        protected PokerSession session
        {
            get { return SmartfoxConnectionManager.instance.activeSession as PokerSession; }
        }

        protected PokerUserData me
        {
            get { return (PokerUserData)CasinoApp.instance.user.userData; }
        }

        /// <summary>
        /// The stand-in's account of the logged-in player.
        /// </summary>
        protected StandIn.Player myAccount
        {
            get { return StandIn.GameState.instance.FindPlayer(me.sfxZid); }
        }

        /// <summary>
        /// Logs a guest in and runs until its session is in the lobby.
        /// </summary>
        protected void EnterLobby()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            RunFramesUntil(() => session != null && session.isLoggedIn && session.roomId == PokerSession.LobbyRoomId);
        }

        /// <summary>
        /// Another account of the stand-in, offline.
        /// </summary>
        protected static StandIn.Player NewAccount(string firstName)
        {
            return StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, firstName);
        }

        /// <summary>
        /// Another account logged in to the game server (in its lobby) on a session of its own;
        /// heard keeps the packets it gets.
        /// </summary>
        protected SmartfoxSession Online(StandIn.Player account, Heard heard)
        {
            SmartfoxSession other = new SmartfoxSession();
            other.AddGlobalResponseHandler(heard.Add);
            Login login = new Login();
            login.zid = account.zid;
            login.password = account.sfxHash;
            login.socialNetworkId = account.snid;
            login.protocolVersion = PokerSession.SmartfoxProtocolVersion;
            other.LogIn(login, PokerSession.Zone);
            other.Connect("127.0.0.1", host.sfxPort);
            otherSessions.Add(other);
            RunFramesUntil(() => heard.Has("joinOK"));
            return other;
        }

        /// <summary>
        /// The packets another player's session parsed, in order.
        /// </summary>
        protected class Heard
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

            public List<T> All<T>() where T : class, ISmartFoxPacket
            {
                return received.FindAll(p => p.Value is T).ConvertAll(p => (T)p.Value);
            }

            public T Last<T>() where T : class, ISmartFoxPacket
            {
                List<T> all = All<T>();
                return all.Count == 0 ? null : all[all.Count - 1];
            }

            public void Clear()
            {
                received.Clear();
            }
        }

        public override void Dispose()
        {
            foreach (SmartfoxSession other in otherSessions)
            {
                other.Dispose();
            }
            base.Dispose();
            Singleton<PokerRouter>.Release();
        }
    }
}
