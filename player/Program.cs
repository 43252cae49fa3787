// The start of the game without Unity. It does only what the Unity player does: it sets the
// Resources and data folders, puts the start scene's objects into the scene (the root object with
// PokerBootstrap and the components that Bootstrap.Awake looks up, and the loading screen that
// PokerBootstrap shows), loads a later scene from its view in Resources when the game asks for it,
// and runs frames until Application.Quit or until the time given on the command line has passed.
// All the game's own work starts from the components' Awake.
//
//   Player [--seconds N] [--port P] [--data DIR] [--resources DIR]
//     --seconds    stop after N seconds of real time (default: run until the app quits)
//     --port       port of the stand-in game server on 127.0.0.1: replaces the port of every
//                  address in AppConfig's server list (default: the ports the asset names)
//     --data       folder for persistentDataPath and PlayerPrefs (default: UserData next to the program)
//     --resources  folder that Resources.Load reads (default: Resources next to the program)
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Zdk;
using Wellezo.Poker.Unity;

namespace Player
{
    public static class Program
    {
        public const float FrameSeconds = 1f / 30f;
        public const string StartSceneName = "Bootstrap";
        public const string ScenesFolder = "Scenes/";

        public static int Main(string[] args)
        {
            double seconds = double.PositiveInfinity;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                case "--seconds":
                    seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
                    break;
                case "--port":
                    port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                    break;
                case "--data":
                    EngineHost.DataPath = args[i + 1];
                    break;
                case "--resources":
                    EngineHost.ResourcesPath = args[i + 1];
                    break;
                default:
                    Console.Error.WriteLine("Player: unknown option " + args[i]);
                    return 2;
                }
            }

            Start(port);
            Run(seconds);
            return 0;
        }

        /// <summary>
        /// Points the servers at the port (when given) and loads the start scene.
        /// </summary>
        public static void Start(int port)
        {
            if (port > 0)
            {
                PointServersAt(port);
            }
            EngineHost.SceneLoader = LoadSceneObjects;
            SceneManager.LoadScene(StartSceneName);
        }

        /// <summary>
        /// Runs frames at FrameSeconds each until the app quits or seconds of real time have passed,
        /// then quits as Unity does (OnApplicationQuit to every behaviour, PlayerPrefs saved).
        /// </summary>
        public static void Run(double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
            {
                long frameStart = clock.ElapsedMilliseconds;
                EngineHost.RunFrame(FrameSeconds);
                int rest = (int)(FrameSeconds * 1000f) - (int)(clock.ElapsedMilliseconds - frameStart);
                if (rest > 0)
                {
                    Thread.Sleep(rest);
                }
            }
            if (!EngineHost.QuitRequested)
            {
                Application.Quit();
                EngineHost.RunFrame(FrameSeconds);
            }
            PlayerPrefs.Save();
            Debug.Log("Player: stopped after " + clock.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s");
        }

        /// <summary>
        /// The start scene's objects are made here; a later scene's objects are its view in
        /// Resources/Scenes/.
        /// </summary>
        private static void LoadSceneObjects(string sceneName)
        {
            if (sceneName == StartSceneName)
            {
                CreateStartSceneObjects();
                return;
            }
            GameObject view = Resources.Load<GameObject>(ScenesFolder + sceneName);
            if (view == null)
            {
                Debug.LogError("Player: no view for scene " + sceneName + " in Resources/" + ScenesFolder);
                return;
            }
            GameObject sceneObject = UnityEngine.Object.Instantiate(view);
            sceneObject.name = sceneName;
            Debug.Log("Player: scene " + sceneName + " loaded");
        }

        /// <summary>
        /// What the start scene holds in the Unity project: the loading screen (its view is stored
        /// inactive, PokerBootstrap shows it) and the root object with PokerBootstrap and the
        /// components that Bootstrap.Awake looks up.
        /// </summary>
        private static void CreateStartSceneObjects()
        {
            GameObject loadingScreen = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("LoadingScreen"));
            loadingScreen.name = "LoadingScreen";

            // Made inactive so that every component and field is in place before the first Awake,
            // as when Unity loads a scene.
            GameObject root = new GameObject("PokerBootstrap");
            root.SetActive(false);
            root.AddComponent<NetReachabilityMonitor>();
            root.AddComponent<CasinoZDKComponent>();
            PokerBootstrap bootstrap = root.AddComponent<PokerBootstrap>();
            bootstrap.loadingScreen = loadingScreen;
            Debug.Log("Player: scene " + StartSceneName + " loaded, waking PokerBootstrap");
            root.SetActive(true);
        }

        /// <summary>
        /// The setting that points the game's addresses at the stand-in server: the port of every
        /// address of AppConfig's server list becomes port.
        /// </summary>
        private static void PointServersAt(int port)
        {
            foreach (ServerConfig.Server server in AppConfig.instance.serverList.servers)
            {
                server.baseUrl = WithPort(server.baseUrl, port);
                server.ajaxPath = WithPort(server.ajaxPath, port);
                server.imagePath = WithPort(server.imagePath, port);
                server.apiUrl = WithPort(server.apiUrl, port);
            }
        }

        private static string WithPort(string url, int port)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            UriBuilder builder = new UriBuilder(url);
            builder.Port = port;
            return builder.Uri.AbsoluteUri.TrimEnd('/');
        }
    }
}
