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
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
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
    /// J78, J81 and J82 from the start the player makes (player/Program.Start), against the
    /// game server stand-in behind a FileHost that keeps what the game sends: the tracking parts
    /// the start scene and PokerBootstrap set going, and what they send once a guest logs in.
    /// </summary>
    public class StartTrackingTests : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object previousApp;
        private readonly string previousDataPath;
        private readonly ILocalStorage previousStorage;
        private readonly Wellezo.Core.ZLogger.Config previousLogConfig;
        private readonly List<string[]> previousServers = new List<string[]>();
        private readonly string dataPath;
        private readonly StandIn.GameServerHost host;
        private readonly FileHost web = new FileHost();

        public StartTrackingTests()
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
            Tracker.TearDown();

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

        public void Dispose()
        {
            Tracker.TearDown();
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
        /// The stats posted to ztrack.php so far.
        /// </summary>
        private List<Dictionary<string, string>> SentStats()
        {
            List<Dictionary<string, string>> stats = new List<Dictionary<string, string>>();
            foreach (string body in web.BodiesTo("/ztrack.php"))
            {
                using (JsonDocument document = JsonDocument.Parse(HttpUtility.ParseQueryString(body)["stats"]))
                {
                    foreach (JsonElement stat in document.RootElement.EnumerateArray())
                    {
                        Dictionary<string, string> fields = new Dictionary<string, string>();
                        foreach (JsonProperty field in stat.EnumerateObject())
                        {
                            fields[field.Name] = field.Value.ToString();
                        }
                        stats.Add(fields);
                    }
                }
            }
            return stats;
        }

        /// <summary>
        /// J81: the start scene's UserAcquisitionTracker starts the attribution tracker once the
        /// pre-auth config has given the anonymous id.
        /// </summary>
        [Fact]
        public void StartSetsGoingAttributionTracking()
        {
            Assert.NotNull(UserData.anonymousId);
            List<string> warnings = new List<string>();
            Log.LogHandler onWarning = (channel, message, trace) => warnings.Add(message);
            Log.instance.WarningLog += onWarning;
            try
            {
                Assert.False(Tracker.Initialize(new InitializationOptions("1", "1", TrackerEnvironment.Production, "1"), new AdjustTracker(null)));
                Assert.Contains(warnings, w => w.Contains("called while started"));
            }
            finally
            {
                Log.instance.WarningLog -= onWarning;
            }
        }

        /// <summary>
        /// J78 and J82: the start's app_entry counter and, once a guest's login completes, the
        /// device signals with their emulator score reach the tracking endpoint.
        /// </summary>
        [Fact]
        public void LoginSendsDeviceSignalsAndTheStartCounters()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            bool completed = false;
            CasinoApp.instance.user.loginCompleted += u => completed = true;
            CasinoApp.instance.user.LogIn();
            Assert.True(EngineHost.RunUntil(() => completed, 20f), "the guest did not log in");

            Assert.True(EngineHost.RunUntil(() => SentStats().Exists(s => s["counter"] == "DeviceSignals" && s["kingdom"] == "score"), 20f),
                "no device signals were sent");
            List<Dictionary<string, string>> stats = SentStats();
            Assert.Equal("0", stats.Find(s => s["counter"] == "DeviceSignals" && s["kingdom"] == "score")["phylum"]);
            Assert.Contains(stats, s => s["counter"] == "DeviceSignals" && s["kingdom"] == "MODEL");
            Assert.Contains(stats, s => s["counter"] == "app_entry");
        }
    }
}
