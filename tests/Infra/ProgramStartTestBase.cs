using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Web;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.UserAcquisition.Unity;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Infra
{
    /// <summary>
    /// A start as the player makes it (player/Program.Start) in a fresh data folder with no app, as
    /// a new process would, against the game server stand-in behind a FileHost that keeps what the
    /// game sends, up to the login screen. What the start changes in the process is put back
    /// afterwards.
    /// </summary>
    public abstract class ProgramStartTestBase : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object previousApp;
        private readonly string previousDataPath;
        private readonly ILocalStorage previousStorage;
        private readonly Wellezo.Core.ZLogger.Config previousLogConfig;
        private readonly List<string[]> previousServers = new List<string[]>();
        private readonly ServerConfig.Server previousServer;
        private readonly string dataPath;
        private readonly StandIn.GameServerHost host;
        protected readonly FileHost web = new FileHost();

        protected ProgramStartTestBase()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "infra-tests-" + Guid.NewGuid().ToString("N"));
            EngineHost.DataPath = dataPath;
            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            previousLogConfig = Wellezo.Core.ZLogger.Config.Current;
            foreach (ServerConfig.Server server in AppConfig.instance.serverList.servers)
            {
                previousServers.Add(new[] { server.baseUrl, server.ajaxPath, server.imagePath, server.apiUrl });
            }
            previousApp = AppField.GetValue(null);
            AppField.SetValue(null, null);
            UserData.anonymousId = null;
            Singleton<PokerRouter>.Release();
            Singleton<EmulatorTracking>.Release();
            // A new process starts with no stats waiting: those that earlier tests left in the
            // batch would be sent with this start's.
            Singleton<ZTrackPhpWrapper>.Release();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
            Tracker.TearDown();
            // As in a new process, the active server is AppConfig's first, which the start points
            // at the stand-in.
            previousServer = ServerConfig.activeServer;
            ServerConfig.activeServer = AppConfig.instance.serverList.servers[0];

            StandIn.ServerLog.enabled = false;
            StandIn.GameState.instance.Reset();
            host = new StandIn.GameServerHost(new StandIn.ServerOptions { httpPort = 0, sfxPort = 0, zoomPort = 0 });
            host.Start();
            web.ForwardTo = host.baseUrl;

            global::Player.Program.Start(web.Port);
            Assert.True(EngineHost.RunUntil(() =>
                BehaviorSingleton<ScreenManager>.IsInstanceValid()
                && ScreenManager.instance.GetCurrentScreen() == LoginScreen.Name
                && !ScreenManager.instance.isScreenLoading, 20f),
                "the login screen was not loaded");
        }

        public virtual void Dispose()
        {
            Tracker.TearDown();
            if (SmartfoxConnectionManager.IsInstanceValid())
            {
                SmartfoxConnectionManager.instance.activeSession = null;
            }
            if (CasinoApp.IsInstanceValid())
            {
                CasinoApp.instance.UnsetEstablishedUserType();
            }
            EngineHost.Reset();
            EngineHost.DataPath = previousDataPath;
            LocalStorage.instance = previousStorage;
            Wellezo.Core.ZLogger.Config.Current = previousLogConfig;
            List<ServerConfig.Server> servers = AppConfig.instance.serverList.servers;
            for (int i = 0; i < previousServers.Count; i++)
            {
                servers[i].baseUrl = previousServers[i][0];
                servers[i].ajaxPath = previousServers[i][1];
                servers[i].imagePath = previousServers[i][2];
                servers[i].apiUrl = previousServers[i][3];
            }
            if (CasinoApp.IsInstanceValid())
            {
                CasinoApp.instance.features.ClearAllCached();
            }
            AppField.SetValue(null, previousApp);
            UserData.anonymousId = null;
            Singleton<PokerRouter>.Release();
            Singleton<EmulatorTracking>.Release();
            Singleton<ZTrackPhpWrapper>.Release();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
            if (previousServer != null)
            {
                ServerConfig.activeServer = previousServer;
            }
            web.Dispose();
            host.Dispose();
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// A guest logs in as the login screen's button has it done: the router is told, then the
        /// user logs in; returns once the login has completed.
        /// </summary>
        protected static void LogInAsGuest()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            bool completed = false;
            CasinoApp.instance.user.loginCompleted += u => completed = true;
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            Assert.True(EngineHost.RunUntil(() => completed, 20f), "the guest did not log in");
        }
    }
}
