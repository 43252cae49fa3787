using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;
using Tests.GameServer;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// The table jobs as the program runs them against the game server stand-in: a guest logs in
    /// (the router starts the SmartFox session, which reaches the lobby), Play Now finds and joins
    /// a table, and the table's scene (Resources/Scenes/HoldemScreen) is loaded as the player
    /// loads it. Other scenes the router asks for are not loaded.
    /// </summary>
    public abstract class TablePlayTestBase : GameServerTestBase
    {
        public const string TableScene = "HoldemScreen";

        private readonly Action<string> previousSceneLoader;

        protected PokerSession session;
        protected PokerTableFeature feature;

        protected TablePlayTestBase()
        {
            Singleton<PokerRouter>.Release();
            previousSceneLoader = EngineHost.SceneLoader;
            EngineHost.SceneLoader = LoadScene;
            global::GameServer.ServerLog.enabled = System.Environment.GetEnvironmentVariable("TABLEPLAY_LOG") == "1";
        }

        /// <summary>
        /// Frames as the player runs them, about 30 a second of real time, so that the game's
        /// timers (turn clocks, heartbeat timeouts) keep pace with the server's.
        /// </summary>
        protected static void RunRealTimeUntil(Func<bool> done, float seconds = 15f)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "condition not met within " + seconds + "s");
                System.Threading.Thread.Sleep(30);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
            }
        }

        protected PokerUserData userData
        {
            get { return (PokerUserData)CasinoApp.instance.user.userData; }
        }

        protected PokerTableModel table
        {
            get { return feature.table; }
        }

        private static void LoadScene(string sceneName)
        {
            if (sceneName != TableScene)
            {
                return;
            }
            GameObject view = Resources.Load<GameObject>("Scenes/" + sceneName);
            Assert.NotNull(view);
            GameObject scene = UnityEngine.Object.Instantiate(view);
            scene.name = view.name;
        }

        /// <summary>
        /// A guest logs in from the login screen: the web login, then the router's SmartFox
        /// session, logged in and in the lobby room, with the lobby screen loaded.
        /// </summary>
        protected void LogInToLobby()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            RunRealTimeUntil(() =>
            {
                session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
                return session != null && session.isLoggedIn && session.roomId == session.lobbyId
                    && !(ScreenManager.IsInstanceValid() && ScreenManager.instance.isScreenLoading);
            });
        }

        /// <summary>
        /// Play Now from the lobby: the table is found, joined and set up, and its first table
        /// state has arrived.
        /// </summary>
        protected void PlayNow()
        {
            session.JoinRoom();
            RunRealTimeUntil(() =>
            {
                feature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                return feature != null && feature.tableStateMachine != null && feature.tableStateMachine.currentState is PlayingState;
            });
        }

        public override void Dispose()
        {
            Singleton<PokerRouter>.Release();
            EngineHost.SceneLoader = previousSceneLoader;
            base.Dispose();
        }
    }
}
