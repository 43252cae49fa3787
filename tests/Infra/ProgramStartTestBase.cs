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
using Wellezo.Casino.Utility.DeviceInformation;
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
    /// game sends, up to the login screen, with the addresses the device opened
    /// (Application.OpenURL) kept. What the start changes in the process is put back afterwards.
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
        protected readonly List<string> openedUrls = new List<string>();
        private readonly Application.LogCallback listener;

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
            ReleaseProcessSingletons();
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
            listener = (message, stackTrace, type) =>
            {
                if (message.StartsWith("Application.OpenURL "))
                {
                    lock (openedUrls)
                    {
                        openedUrls.Add(message.Substring("Application.OpenURL ".Length));
                    }
                }
            };
            Application.logMessageReceivedThreaded += listener;
        }

        public virtual void Dispose()
        {
            Application.logMessageReceivedThreaded -= listener;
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
            ReleaseProcessSingletons();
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
        /// The player quits and starts the app again: what it kept on the device stays.
        /// </summary>
        protected void Restart()
        {
            Application.Quit();
            EngineHost.RunFrame(1f / 30f);
            PlayerPrefs.Save();
            Tracker.TearDown();
            if (SmartfoxConnectionManager.IsInstanceValid())
            {
                SmartfoxConnectionManager.instance.activeSession = null;
            }
            CasinoApp.instance.features.ClearAllCached();
            EngineHost.Reset();
            AppField.SetValue(null, null);
            UserData.anonymousId = null;
            ReleaseProcessSingletons();
            ServerConfig.activeServer = AppConfig.instance.serverList.servers[0];
            global::Player.Program.Start(web.Port);
        }

        /// <summary>
        /// The singletons a process holds that a new one starts without. A new process has no stats
        /// waiting (those that earlier starts left in the batch would be sent with this start's),
        /// and no connection manager (table machines of earlier starts listen to its sessions).
        /// </summary>
        private static void ReleaseProcessSingletons()
        {
            Singleton<PokerRouter>.Release();
            Singleton<EmulatorTracking>.Release();
            Singleton<ZTrackPhpWrapper>.Release();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
            Singleton<SmartfoxConnectionManager>.Release();
        }

        /// <summary>
        /// The stand-in server the program talks to (its state and sockets, for what a test checks).
        /// </summary>
        protected StandIn.GameServerHost server
        {
            get { return host; }
        }

        /// <summary>
        /// The active object named so, or whose path of names ends so ("Card/Play"); null if none.
        /// </summary>
        protected static GameObject Find(string name)
        {
            GameObject found = GameObject.Find(name);
            if (found != null && found.activeInHierarchy)
            {
                return found;
            }
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                if (go.activeInHierarchy && (go.name == name || PathOf(go).EndsWith("/" + name)))
                {
                    return go;
                }
            }
            return null;
        }

        protected static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                path = t.gameObject.name + "/" + path;
            }
            return path;
        }

        /// <summary>The texts of the active labels.</summary>
        protected static List<string> Labels()
        {
            List<string> texts = new List<string>();
            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (label.gameObject.activeInHierarchy && label.text != null)
                {
                    texts.Add(label.text);
                }
            }
            return texts;
        }

        /// <summary>Runs frames until the active object exists; returns it.</summary>
        protected static GameObject WaitFor(string name, float seconds = 20f)
        {
            GameObject found = null;
            Assert.True(EngineHost.RunUntil(() => (found = Find(name)) != null, seconds), "no object " + name + " appeared");
            return found;
        }

        /// <summary>Runs frames until an active label's text contains the text.</summary>
        protected static void WaitForText(string text, float seconds = 20f)
        {
            Assert.True(EngineHost.RunUntil(() => Labels().Exists(l => l.Contains(text)), seconds),
                "no label shows \"" + text + "\"; labels: " + string.Join(" | ", Labels()));
        }

        /// <summary>Runs frames until the screen manager has loaded the screen.</summary>
        protected static void WaitForScreen(string screen, float seconds = 20f)
        {
            Assert.True(EngineHost.RunUntil(() => ScreenManager.instance.GetCurrentScreen() == screen && !ScreenManager.instance.isScreenLoading, seconds),
                "the screen " + screen + " was not loaded (now " + ScreenManager.instance.GetCurrentScreen() + ")");
        }

        /// <summary>
        /// Runs frames at the player's pace (about 30 a second of real time, as the driver does)
        /// until the condition holds, so that the game's clocks (the SmartFox silence timeout)
        /// keep pace with the server's while a table plays.
        /// </summary>
        protected static void WaitInRealTime(System.Func<bool> done, float seconds, string what)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, what + " within " + seconds + " s; labels: " + string.Join(" | ", Labels()));
                System.Threading.Thread.Sleep(30);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
            }
        }

        /// <summary>Taps the active object as a user does (waiting for it first) and runs a frame.</summary>
        protected static void Tap(string name)
        {
            GameObject go = WaitFor(name);
            Assert.True(UICamera.Click(go), "the object can't be tapped: " + name);
            EngineHost.RunFrame(1f / 30f);
        }

        /// <summary>Types the text into the UIInput on the object (or under it).</summary>
        protected static void Type(string name, string text)
        {
            GameObject go = WaitFor(name);
            UIInput input = go.GetComponent<UIInput>() ?? go.GetComponentInChildren<UIInput>();
            Assert.True(input != null, "no input on " + name);
            input.value = text;
            EngineHost.RunFrame(1f / 30f);
        }

        /// <summary>
        /// A guest logs in by the login screen's button, as a new user does, and closes the welcome
        /// grant that a new player's lobby offers first; returns at the lobby.
        /// </summary>
        protected static void TapGuestLogin()
        {
            TapGuestLoginToWelcome();
            CloseWelcome();
        }

        /// <summary>Closes the welcome grant the lobby offers, as a user does.</summary>
        protected static void CloseWelcome()
        {
            Tap("LobbyFtuePopup(Clone)/Content/CloseButton");
            Assert.True(EngineHost.RunUntil(() => Find("LobbyFtuePopup(Clone)") == null, 10f), "the welcome popup stayed");
        }

        /// <summary>
        /// A guest logs in by the login screen's button; returns at the lobby, which offers the
        /// welcome grant.
        /// </summary>
        protected static void TapGuestLoginToWelcome()
        {
            Tap("GuestLoginButton");
            WaitForScreen(LobbyScreen.Name);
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

        /// <summary>
        /// The stand-in's account of this device's guest, made now and set up as given; the guest
        /// login then logs in to it.
        /// </summary>
        protected static StandIn.Player ReturningGuest(Action<StandIn.Player> earned)
        {
            lock (StandIn.GameState.instance.sync)
            {
                StandIn.Player guest = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, null);
                guest.ipid = DeviceInfo.currentDevice.uniqueDeviceId;
                earned(guest);
                return guest;
            }
        }

        /// <summary>
        /// The count stats posted to ztrack.php so far, each as its level names and values.
        /// </summary>
        protected List<Dictionary<string, string>> SentStats()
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
                        if (fields.ContainsKey("counter"))
                        {
                            stats.Add(fields);
                        }
                    }
                }
            }
            return stats;
        }

        /// <summary>
        /// True once a stat with these levels (name, value pairs) was posted.
        /// </summary>
        protected bool StatSent(params string[] levels)
        {
            return StatsSent(levels) > 0;
        }

        /// <summary>
        /// How many stats with these levels (name, value pairs) were posted.
        /// </summary>
        protected int StatsSent(params string[] levels)
        {
            return SentStats().FindAll(stat =>
            {
                for (int i = 0; i + 1 < levels.Length; i += 2)
                {
                    string value;
                    if (!stat.TryGetValue(levels[i], out value) || value != levels[i + 1])
                    {
                        return false;
                    }
                }
                return true;
            }).Count;
        }
    }
}
