/*
 * Runs the client's real start against an HTTP server and checks what it left behind: the
 * bootstrap and app types, the loaded login screen, the stored anonymous id, the Facebook
 * permissions and the levers. One test uses the StandIn GameServerHost and compares against its
 * own Config_PreAuth answer; the other uses FailingPreAuthServer to show a failed answer leaves
 * the defaults in place. The constructor records the process-wide state the start rewrites and
 * clears the app singleton, and Dispose restores all of it so tests stay independent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Config;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Unity;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Start
{
    /// <summary>
    /// J01 and J02 from the start the player makes (player/Program.Start): the start scene wakes
    /// PokerBootstrap, which asks the server for Config_PreAuth and, with no stored user, routes to
    /// the login screen. Each test starts with a fresh data folder and no app, as a new process
    /// would, and puts back afterwards what the start changed in the process.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Reflection on the app's private static singleton field lets the test clear it before the
        /// start and put the earlier app back afterwards.
        /// </summary>
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object previousApp;
        private readonly string previousDataPath;
        private readonly ILocalStorage previousStorage;
        private readonly Wellezo.Core.ZLogger.Config previousLogConfig;
        /// <summary>
        /// One entry per configured server, in list order, holding baseUrl, ajaxPath, imagePath and
        /// apiUrl.
        /// </summary>
        private readonly List<string[]> previousServers = new List<string[]>();
        private readonly string dataPath;

        public StartTests()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            // A unique folder name under the temp path; it is not created here, and Dispose
            // deletes it if present.
            dataPath = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
            EngineHost.DataPath = dataPath;
            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            previousLogConfig = Wellezo.Core.ZLogger.Config.Current;
            foreach (ServerConfig.Server server in AppConfig.instance.serverList.servers)
            {
                previousServers.Add(new[] { server.baseUrl, server.ajaxPath, server.imagePath, server.apiUrl });
            }
            previousApp = AppField.GetValue(null);
            // With no app set, the start has to create the app itself, as in a new process.
            AppField.SetValue(null, null);
            UserData.anonymousId = null;
            Singleton<PokerRouter>.Release();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            EngineHost.DataPath = previousDataPath;
            LocalStorage.instance = previousStorage;
            Wellezo.Core.ZLogger.Config.Current = previousLogConfig;
            List<ServerConfig.Server> servers = AppConfig.instance.serverList.servers;
            // Restored by index, which relies on the server list keeping the same length and order
            // through the start.
            for (int i = 0; i < previousServers.Count; i++)
            {
                servers[i].baseUrl = previousServers[i][0];
                servers[i].ajaxPath = previousServers[i][1];
                servers[i].imagePath = previousServers[i][2];
                servers[i].apiUrl = previousServers[i][3];
            }
            if (CasinoApp.IsInstanceValid())
            {
                // The cached features of the app the start built are dropped before the earlier
                // app is put back.
                CasinoApp.instance.features.ClearAllCached();
            }
            AppField.SetValue(null, previousApp);
            UserData.anonymousId = null;
            Singleton<PokerRouter>.Release();
            Singleton<Wellezo.Casino.Unity.Notifications.CasinoNotificationManager>.Release();
            try
            {
                // A folder that was never created throws DirectoryNotFoundException, itself an
                // IOException, so it is ignored as well.
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Starts as the player does against the server on port and runs frames until the login
        /// screen is loaded.
        /// </summary>
        private static void StartUntilLoginScreen(int port)
        {
            global::Player.Program.Start(port);
            // All four conditions must hold together within 20f: the screen manager exists, the
            // login screen is current, no screen is loading and a LoginScreen object is present.
            Assert.True(EngineHost.RunUntil(() =>
                BehaviorSingleton<ScreenManager>.IsInstanceValid()
                && ScreenManager.instance.GetCurrentScreen() == LoginScreen.Name
                && !ScreenManager.instance.isScreenLoading
                && UnityEngine.Object.FindObjectOfType<LoginScreen>() != null, 20f),
                "the login screen was not loaded");

            Assert.IsType<PokerBootstrap>(Bootstrap.instance);
            Assert.IsType<PokerApp>(CasinoApp.instance);
            Assert.Null(CasinoApp.instance.user);
            Assert.False(ScreenManager.instance.IsShowingLoadingScreen());
        }

        [Fact]
        public void StartAgainstTheStandInServerAppliesThePreAuthConfigAndOpensTheLoginScreen()
        {
            StandIn.ServerLog.enabled = false;
            StandIn.GameState.instance.Reset();
            // Port 0 for each listener lets the host pick ports; host.httpPort then gives the real
            // HTTP one.
            using (StandIn.GameServerHost host = new StandIn.GameServerHost(new StandIn.ServerOptions { httpPort = 0, sfxPort = 0, zoomPort = 0 }))
            {
                host.Start();

                StartUntilLoginScreen(host.httpPort);

                // The stand-in gives a device the same answer each time it asks.
                JsonElement answer = AskPreAuth(host.ajaxPath, DeviceInfo.currentDevice.uniqueDeviceId);
                // The same id must appear three ways: as the answer's number, as the zLiveId text
                // of UserData.anonymousId and as the long kept in local storage under
                // "anonymousId".
                long anonymousId = answer.GetProperty("anonymousId").GetInt64();
                Assert.NotNull(UserData.anonymousId);
                Assert.Equal(anonymousId.ToString(), UserData.anonymousId.zLiveId);
                Assert.Equal(anonymousId, LocalStorage.instance.GetLong("anonymousId"));

                List<string> permissions = new List<string>();
                foreach (JsonElement permission in answer.GetProperty("FacebookPermissions").EnumerateArray())
                {
                    permissions.Add(permission.GetString());
                }
                Assert.Equal(permissions.ToArray(), PreAuthAppConfig.GetFacebookPermissions());

                foreach (JsonProperty lever in answer.GetProperty("preAuthLevers").EnumerateObject())
                {
                    // Compared as text ignoring case, so values that differ only in case, such as
                    // true and True, still match.
                    Assert.Equal(lever.Value.ToString(), CasinoApp.instance.levers.Get<string>(lever.Name, null), ignoreCase: true);
                }
            }
        }

        [Fact]
        public void AFailedPreAuthAnswerKeepsTheDefaultsAndStillOpensTheLoginScreen()
        {
            using (FailingPreAuthServer server = new FailingPreAuthServer())
            {
                StartUntilLoginScreen(server.port);

                // The config was asked for, so the defaults below come from rejecting the answer,
                // not from never asking.
                Assert.Contains("/ajax/Config_PreAuth.php", server.paths);
                Assert.NotNull(CasinoApp.instance.features.GetCached<PreAuthAppConfig>());
                Assert.Null(UserData.anonymousId);
                Assert.Equal(0L, LocalStorage.instance.GetLong("anonymousId", 0));
                // These defaults differ from the failed answer's public_profile, and neither its
                // lever nor its anonymousId of 777 is applied.
                Assert.Equal(new[] { "email", "user_friends" }, PreAuthAppConfig.GetFacebookPermissions());
                Assert.False(CasinoApp.instance.levers.Get<bool>(FailingPreAuthServer.Lever, false));
            }
        }

        private static JsonElement AskPreAuth(string ajaxPath, string ipid)
        {
            using (HttpClient client = new HttpClient())
            {
                string body = client.GetStringAsync(ajaxPath + "/Config_PreAuth.php?ipid=" + Uri.EscapeDataString(ipid)).Result;
                using (JsonDocument document = JsonDocument.Parse(body))
                {
                    // Clone keeps the element usable after the JsonDocument is disposed on leaving
                    // the using block.
                    return document.RootElement.GetProperty("responseData").Clone();
                }
            }
        }

        /// <summary>
        /// A web server on 127.0.0.1 whose Config_PreAuth answer fails (responseSuccess false,
        /// though it carries data); every other request gets an empty success. It keeps the paths
        /// asked for.
        /// </summary>
        private sealed class FailingPreAuthServer : IDisposable
        {
            /// <summary>
            /// Turned on only inside the failed answer, so finding it on would show the failed data
            /// was applied.
            /// </summary>
            public const string Lever = "start.failedAnswerLever";

            private readonly HttpListener listener = new HttpListener();
            private readonly List<string> received = new List<string>();

            public FailingPreAuthServer()
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task.Run(Serve);
            }

            public int port { get; private set; }

            /// <summary>
            /// Returns a copy taken under the lock, so callers can enumerate it while requests keep
            /// arriving.
            /// </summary>
            public List<string> paths
            {
                get { lock (received) { return new List<string>(received); } }
            }

            private async Task Serve()
            {
                // Requests are answered one at a time on this loop; closing the listener in
                // Dispose makes GetContextAsync throw and the loop return.
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string path = context.Request.Url.AbsolutePath;
                    lock (received)
                    {
                        received.Add(path);
                    }
                    // An ordinal suffix match accepts the file under any prefix, for example
                    // /ajax/Config_PreAuth.php.
                    string body = path.EndsWith("/Config_PreAuth.php", StringComparison.Ordinal)
                        ? "{\"action\":\"Config_PreAuth\",\"responseSuccess\":false,\"responseCode\":-1,\"responseMessage\":\"Down for maintenance\","
                          + "\"responseData\":{\"FacebookPermissions\":[\"public_profile\"],\"preAuthLevers\":{\"" + Lever + "\":true},\"anonymousId\":777}}"
                        : "{}";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
