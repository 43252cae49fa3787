using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// Each test runs the game as the poker app (PokerApp, whose user data is PokerUserData) with
    /// fresh player prefs, and with the active server pointed at a listener on 127.0.0.1. What it
    /// replaces (app, server, storage) is put back afterwards. Without an AppConfig in the
    /// resources, one naming the poker app is written to a folder of the test's own. The tests
    /// share the engine scene, so they run one at a time (one collection, also when this area's
    /// tests are built alone).
    /// </summary>
    [Collection("Engine")]
    public abstract class UsersTestBase : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        protected readonly LoopbackServer server = new LoopbackServer();
        private readonly object previousApp;
        private readonly ServerConfig.Server previousServer;
        private readonly string previousDataPath;
        private readonly string previousResourcesPath;
        private readonly ILocalStorage previousStorage;
        private readonly string dataPath;

        protected UsersTestBase()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            previousResourcesPath = EngineHost.ResourcesPath;
            dataPath = Path.Combine(Path.GetTempPath(), "users-tests-" + Guid.NewGuid().ToString("N"));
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

            previousServer = ServerConfig.activeServer;
            string root = server.BaseUrl;
            ServerConfig.activeServer = new ServerConfig.Server("listener", root, root + "/ajax", root + "/img", root + "/api");
        }

        protected static void RunFramesUntil(Func<bool> done)
        {
            Assert.True(EngineHost.RunUntil(done, 15f), "condition not met within 15s");
        }

        public virtual void Dispose()
        {
            CasinoApp.instance.UnsetEstablishedUserType();
            if (previousServer != null)
            {
                ServerConfig.activeServer = previousServer;
            }
            AppField.SetValue(null, previousApp);
            LocalStorage.instance = previousStorage;
            EngineHost.Reset();
            EngineHost.DataPath = previousDataPath;
            EngineHost.ResourcesPath = previousResourcesPath;
            server.Dispose();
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
