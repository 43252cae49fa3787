using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Wellezo.Poker.Table;
using Xunit;

namespace Tests.Table
{
    /// <summary>
    /// Runs the game as the poker app with fresh player prefs, and gives the tests a game server
    /// of their own: a socket on 127.0.0.1 that the active SmartFox session connects to and that
    /// writes the server's messages. What it replaces is put back afterwards.
    /// </summary>
    [Collection("Engine")]
    public abstract class TableTestBase : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object previousApp;
        private readonly string previousDataPath;
        private readonly string previousResourcesPath;
        private readonly ILocalStorage previousStorage;
        private readonly string dataPath;
        private TcpListener listener;
        private TcpClient serverSide;

        protected TableTestBase()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "table-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.DataPath = dataPath;

            // The app settings the game reads from Resources, unless an earlier test has loaded them
            // (AppConfig keeps the first it reads): the poker app, no extra levers.
            previousResourcesPath = EngineHost.ResourcesPath;
            if (AppConfig.instance == null)
            {
                string resources = Path.Combine(dataPath, "Resources");
                Directory.CreateDirectory(resources);
                File.WriteAllText(Path.Combine(resources, "AppConfig.asset.json"),
                    "{\"type\":\"Wellezo.Casino.Config.AppConfig\",\"fields\":{\"appClass\":\"Wellezo.Poker.PokerApp, Assembly-CSharp\",\"featureLevers\":[]}}");
                EngineHost.ResourcesPath = resources;
            }

            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            LocalStorage.instance = new PlayerPrefsStorage();

            previousApp = AppField.GetValue(null);
            AppField.SetValue(null, new PokerApp());
            // The table feature's switch is on, and features are built only for the apps listed in
            // "client.fallbackApps" (the game's own are "Casino"): the levers the server would send.
            CasinoApp.instance.levers.Set(PokerTableFeature.Name, true);
            CasinoApp.instance.levers.Set("client.fallbackApps", new[] { "Casino" });
        }

        protected static void RunFramesUntil(Func<bool> done)
        {
            Assert.True(EngineHost.RunUntil(done, 15f), "condition not met within 15s");
        }

        /// <summary>
        /// Makes a plain session the active one and connects it to the test's server socket.
        /// </summary>
        protected SmartfoxSession ConnectSession()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SmartfoxSession session = new SmartfoxSession();
            SmartfoxConnectionManager.instance.activeSession = session;
            session.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            serverSide = listener.AcceptTcpClient();
            RunFramesUntil(() => session.isConnected);
            return session;
        }

        /// <summary>
        /// Writes one server message, ended by the zero byte, and runs frames until the session has
        /// dispatched it (until done holds).
        /// </summary>
        protected void ServerSends(string message, Func<bool> done)
        {
            byte[] text = Encoding.UTF8.GetBytes(message);
            byte[] bytes = new byte[text.Length + 1];
            Buffer.BlockCopy(text, 0, bytes, 0, text.Length);
            serverSide.GetStream().Write(bytes, 0, bytes.Length);
            RunFramesUntil(done);
        }

        public virtual void Dispose()
        {
            if (SmartfoxConnectionManager.IsInstanceValid())
            {
                SmartfoxConnectionManager.instance.activeSession = null;
            }
            if (serverSide != null)
            {
                serverSide.Close();
            }
            if (listener != null)
            {
                listener.Stop();
            }
            if (CasinoApp.instance != null)
            {
                CasinoApp.instance.UnsetEstablishedUserType();
            }
            AppField.SetValue(null, previousApp);
            LocalStorage.instance = previousStorage;
            EngineHost.Reset();
            EngineHost.DataPath = previousDataPath;
            EngineHost.ResourcesPath = previousResourcesPath;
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
