using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.GameServer
{
    /// <summary>
    /// Each test runs the game as the poker app with fresh player prefs against the game server
    /// stand-in (stubs/GameServer) started in this process on free ports of 127.0.0.1: the active
    /// server's URLs are the stand-in's, and the SmartFox list it answers names its socket.
    /// </summary>
    public abstract class GameServerTestBase : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        protected readonly StandIn.GameServerHost host;
        private readonly object previousApp;
        private readonly ServerConfig.Server previousServer;
        private readonly string previousDataPath;
        private readonly string previousResourcesPath;
        private readonly ILocalStorage previousStorage;
        private readonly string dataPath;

        protected GameServerTestBase()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            previousResourcesPath = EngineHost.ResourcesPath;
            dataPath = Path.Combine(Path.GetTempPath(), "gameserver-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.DataPath = dataPath;

            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            LocalStorage.instance = new PlayerPrefsStorage();

            if (AppConfig.instance == null)
            {
                string resources = Path.Combine(dataPath, "Resources");
                Directory.CreateDirectory(resources);
                File.WriteAllText(Path.Combine(resources, "AppConfig.asset.json"),
                    "{\"type\":\"Wellezo.Casino.Config.AppConfig\",\"fields\":{\"appClass\":\"Wellezo.Poker.PokerApp\",\"featureLevers\":[]}}");
                EngineHost.ResourcesPath = resources;
            }

            previousApp = AppField.GetValue(null);
            AppField.SetValue(null, new PokerApp());

            StandIn.ServerLog.enabled = false;
            StandIn.GameState.instance.Reset();
            host = new StandIn.GameServerHost(new StandIn.ServerOptions { httpPort = 0, sfxPort = 0, zoomPort = 0 });
            host.Start();

            previousServer = ServerConfig.activeServer;
            ServerConfig.activeServer = new ServerConfig.Server("stand-in", host.baseUrl, host.ajaxPath, host.imagePath, host.apiUrl);
        }

        protected static void RunFramesUntil(Func<bool> done, float seconds = 15f)
        {
            Assert.True(EngineHost.RunUntil(done, seconds), "condition not met within " + seconds + "s");
        }

        /// <summary>
        /// The feature as the program gets it: requested through the app's feature registry.
        /// Null when the registry refuses it (switched off or failed to initialize).
        /// </summary>
        protected static T RequestFeature<T>() where T : Wellezo.Casino.FeatureFramework.Feature
        {
            T feature = null;
            bool done = false;
            CasinoApp.instance.features.Request<T>(f => { feature = f; done = true; }, () => done = true);
            RunFramesUntil(() => done);
            return feature;
        }

        public virtual void Dispose()
        {
            // Features are disposed while the user is still there: some (PlayNow) store per-user
            // values when disposed, as they do in the program on a refresh.
            CasinoApp.instance.features.ClearAllCached();
            if (SmartfoxConnectionManager.IsInstanceValid())
            {
                SmartfoxConnectionManager.instance.activeSession = null;
            }
            CasinoApp.instance.UnsetEstablishedUserType();
            if (previousServer != null)
            {
                ServerConfig.activeServer = previousServer;
            }
            AppField.SetValue(null, previousApp);
            LocalStorage.instance = previousStorage;
            EngineHost.Reset();
            // A screen's popup displayer is kept across scene loads; the next test's screens
            // register their own.
            Singleton<Wellezo.Casino.Unity.UI.Popups.PopupManager>.Release();
            Singleton<Wellezo.Casino.Unity.UI.Popups.PopupFactory>.Release();
            EngineHost.DataPath = previousDataPath;
            EngineHost.ResourcesPath = previousResourcesPath;
            host.Dispose();
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
