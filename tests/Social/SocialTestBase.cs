using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Tests.GameServer;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI.Popups;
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
            // Popups still loading or shown in earlier tests would block this test's popups.
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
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
        /// Logs a guest in and runs until the lobby screen is loaded (objects made before it would
        /// go with the scene it replaces).
        /// </summary>
        protected void EnterLobbyScreen()
        {
            EnterLobby();
            RunFramesUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScreen"
                && !Wellezo.Casino.Unity.BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.isScreenLoading);
        }

        /// <summary>
        /// The lobby screen's popup context with the lobby's camera, whose clip planes bound the
        /// depth of queued popups.
        /// </summary>
        protected static void OpenLobbyPopupContext()
        {
            OpenPopupContext("LobbyScreen");
            new GameObject("Main Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
        }

        /// <summary>
        /// A popup displayer with its default queue and the popup context of the named screen, as
        /// the screen's scene holds them, so that popups made by the factory are shown.
        /// </summary>
        protected static void OpenPopupContext(string screenName)
        {
            GameObject screen = new GameObject(screenName);
            screen.SetActive(false);
            PopupQueue queue = screen.AddComponent<PopupQueue>();
            queue.collectionTag = "default";
            PopupDisplayer displayer = screen.AddComponent<PopupDisplayer>();
            typeof(PopupDisplayer).GetField("collections", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(displayer, new List<PopupCollection> { queue });
            typeof(PopupDisplayer).GetField("defaultCollection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(displayer, queue);
            screen.SetActive(true);
            PopupContext context = screen.AddComponent<PopupContext>();
            context.identifier = screenName;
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
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
        }
    }
}
