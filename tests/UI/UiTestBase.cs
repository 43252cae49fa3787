using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// The UI tests share the engine's frames, the app and the packet maps, so they run one at a
    /// time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class UiCollection
    {
        public const string Name = "UI";
    }

    /// <summary>
    /// Each test runs as the poker app with fresh player prefs and the active server pointed at a
    /// listener on 127.0.0.1 that answers each AJAX action with what the test gives. What it
    /// replaces (app, server, storage, engine scene) is put back afterwards.
    /// </summary>
    public abstract class UiTestBase : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        protected readonly AjaxListener server = new AjaxListener();
        private readonly object previousApp;
        private readonly ServerConfig.Server previousServer;
        private readonly string previousDataPath;
        private readonly string previousResourcesPath;
        private readonly ILocalStorage previousStorage;
        private readonly string dataPath;

        protected UiTestBase()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            previousResourcesPath = EngineHost.ResourcesPath;
            dataPath = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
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
            CasinoApp.instance.features.ClearAllCached();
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

    /// <summary>
    /// An HTTP listener on 127.0.0.1 that records each AJAX call (its action and request data) and
    /// answers it with Answers[action], or an empty success for actions not given.
    /// </summary>
    public sealed class AjaxListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<KeyValuePair<string, string>> calls = new List<KeyValuePair<string, string>>();

        public readonly Dictionary<string, string> Answers = new Dictionary<string, string>();

        public AjaxListener()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public string BaseUrl { get; private set; }

        /// <summary>
        /// A successful AJAX answer carrying the given responseData object.
        /// </summary>
        public static string Ok(string responseDataJson)
        {
            return "{\"responseSuccess\":true,\"responseCode\":0,\"responseMessage\":\"\",\"responseData\":" + responseDataJson + "}";
        }

        /// <summary>
        /// Action name and its zpAjaxRequest payload, in the order they came.
        /// </summary>
        public List<KeyValuePair<string, string>> Calls
        {
            get { lock (calls) { return new List<KeyValuePair<string, string>>(calls); } }
        }

        public string PayloadOf(string action)
        {
            foreach (KeyValuePair<string, string> call in Calls)
            {
                if (call.Key == action)
                {
                    return call.Value;
                }
            }
            return null;
        }

        private async Task Loop()
        {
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
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string action = Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath);
            string payload = string.Empty;
            if (context.Request.HasEntityBody)
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == "zpAjaxRequest")
                    {
                        payload = WebUtility.UrlDecode(pair.Substring(eq + 1));
                    }
                }
            }

            string answer;
            lock (calls)
            {
                calls.Add(new KeyValuePair<string, string>(action, payload));
                if (!Answers.TryGetValue(action, out answer))
                {
                    answer = Ok("{\"ok\":true}");
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
