using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Auth;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Unity;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// The bonus, settings and notification jobs against the game server stand-in: a guest logs
    /// in over EP and the levers the server gives after login are loaded, as PokerRouter does once
    /// the login completes.
    /// </summary>
    public abstract class BonusTestBase : Tests.GameServer.GameServerTestBase
    {
        protected PokerUserData userData;
        protected StandIn.Player player;

        private bool started;
        private readonly List<string[]> previousServers = new List<string[]>();
        private readonly Wellezo.Core.ZLogger.Config previousLogConfig = Wellezo.Core.ZLogger.Config.Current;

        /// <summary>
        /// Warnings and errors the game logged during the test: a failure handler's only trace.
        /// </summary>
        protected readonly List<string> warnings = new List<string>();

        protected BonusTestBase()
        {
            Singleton<Log>.instance.WarningLog += OnWarning;
            Singleton<Log>.instance.ErrorLog += OnWarning;
        }

        /// <summary>
        /// Starts the game as the player starts it (Player.Program.Start against the stand-in
        /// server) and runs frames until the login screen is up, for the parts that reach the
        /// start scene's root object through Bootstrap.instance (its pause and quit events).
        /// </summary>
        protected void StartGame()
        {
            started = true;
            foreach (ServerConfig.Server server in AppConfig.instance.serverList.servers)
            {
                previousServers.Add(new[] { server.baseUrl, server.ajaxPath, server.imagePath, server.apiUrl });
            }
            // A new process has no notification manager yet: one left by an earlier start is
            // tied to that start's root object.
            Singleton<CasinoNotificationManager>.Release();
            global::Player.Program.Start(host.httpPort);
            RunFramesUntil(() => BehaviorSingleton<ScreenManager>.IsInstanceValid()
                && ScreenManager.instance.GetCurrentScreen() == LoginScreen.Name
                && !ScreenManager.instance.isScreenLoading, 20f);
            Assert.IsType<PokerBootstrap>(Bootstrap.instance);
        }

        private void OnWarning(string channel, string message, string stackTrace)
        {
            lock (warnings)
            {
                warnings.Add(message);
            }
        }

        public override void Dispose()
        {
            Singleton<Log>.instance.WarningLog -= OnWarning;
            Singleton<Log>.instance.ErrorLog -= OnWarning;
            Singleton<CasinoNotificationManager>.Release();
            // The root object's network monitor goes with the scene; requests no longer ask it.
            Wellezo.Zdk.WebRequestManager.Singleton.SetNetStatusInstance(null);
            Wellezo.Zdk.DapiClientV2.Singleton.SetNetStatusInstance(null);
            base.Dispose();
            if (started)
            {
                Wellezo.Core.ZLogger.Config.Current = previousLogConfig;
                List<ServerConfig.Server> servers = AppConfig.instance.serverList.servers;
                for (int i = 0; i < previousServers.Count; i++)
                {
                    servers[i].baseUrl = previousServers[i][0];
                    servers[i].ajaxPath = previousServers[i][1];
                    servers[i].imagePath = previousServers[i][2];
                    servers[i].apiUrl = previousServers[i][3];
                }
                UserData.anonymousId = null;
                Singleton<Wellezo.Poker.PokerRouter>.Release();
            }
        }

        protected void LogInGuest()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            User user = CasinoApp.instance.user;
            bool completed = false;
            int failedCode = 0;
            user.loginCompleted += u => completed = true;
            user.loginFailed += (u, code, result) => failedCode = code;
            user.LogIn();
            RunFramesUntil(() => completed || failedCode != 0);
            Assert.True(completed, "guest login failed with code " + failedCode);
            userData = (PokerUserData)user.userData;
            player = StandIn.GameState.instance.FindPlayer(userData.sfxZid);

            bool leversLoaded = false;
            CasinoApp.instance.features.Request<GetLevers>(f => leversLoaded = true, () => leversLoaded = true, true);
            RunFramesUntil(() => leversLoaded);
        }
    }
}
