// The start of the game without Unity. It does only what the Unity player does: it sets the
// Resources and data folders, loads the start scene "Bootstrap" (whose root object carries
// PokerBootstrap and the components that Bootstrap.Awake looks up, and the loading screen that
// PokerBootstrap shows), loads each later scene the game asks for, and runs frames until
// Application.Quit or until the time given on the command line has passed. A scene's objects are
// its view in Resources/Scenes/<name>, as the scene file holds them in the Unity project; all the
// game's own work starts from their Awake.
//
//   Player [--seconds N] [--port P] [--data DIR] [--resources DIR]
//     --seconds    stop after N seconds of real time (default: run until the app quits)
//     --port       port of the stand-in game server on 127.0.0.1: replaces the port of every
//                  address in AppConfig's server list (default: the port the asset names)
//     --data       folder for persistentDataPath and PlayerPrefs (default: UserData next to the program)
//     --resources  folder that Resources.Load reads (default: Resources next to the program)
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wellezo.Casino;
using Wellezo.Casino.Config;

namespace Player
{
    public static class Program
    {
        public const float FrameSeconds = 1f / 30f;
        public const string StartScene = "Bootstrap";
        public const string ScenesFolder = "Scenes/";
        public const string ScriptsAssembly = "Assembly-CSharp";

        public static int Main(string[] args)
        {
            double seconds = double.PositiveInfinity;
            int port = 0;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (value == null ? null : args[i])
                {
                case "--seconds":
                    seconds = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "--port":
                    port = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "--data":
                    EngineHost.DataPath = value;
                    break;
                case "--resources":
                    EngineHost.ResourcesPath = value;
                    break;
                default:
                    Console.Error.WriteLine("usage: Player [--seconds N] [--port P] [--data DIR] [--resources DIR]");
                    return 2;
                }
            }

            Start(port);
            Run(seconds);
            return 0;
        }

        /// <summary>
        /// Loads the game's scripts, points the servers at the port (when one is given) and loads
        /// the start scene.
        /// </summary>
        public static void Start(int port)
        {
            // Unity loads the game's scripts before the first scene: the scene's components are
            // found by name in the loaded assemblies.
            Assembly.Load(ScriptsAssembly);
            if (port > 0)
            {
                PointServersAt(port);
            }
            EngineHost.SceneLoader = LoadSceneObjects;
            SceneManager.LoadScene(StartScene);
        }

        /// <summary>
        /// Runs frames of FrameSeconds until the app quits or seconds of real time have passed,
        /// then quits as Unity does: OnApplicationQuit to every behaviour, then every object
        /// destroyed (OnDestroy), then PlayerPrefs saved.
        /// </summary>
        public static void Run(double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
            {
                long frameStart = clock.ElapsedMilliseconds;
                EngineHost.RunFrame(FrameSeconds);
                long rest = (long)(FrameSeconds * 1000f) - (clock.ElapsedMilliseconds - frameStart);
                if (rest > 0)
                {
                    Thread.Sleep((int)rest);
                }
            }
            if (!EngineHost.QuitRequested)
            {
                Application.Quit();
                EngineHost.RunFrame(FrameSeconds);
            }
            EngineHost.Reset();
            PlayerPrefs.Save();
            Debug.Log("Player: stopped after " + clock.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s");
        }

        private static void LoadSceneObjects(string sceneName)
        {
            GameObject view = Resources.Load<GameObject>(ScenesFolder + sceneName);
            if (view == null)
            {
                Debug.LogError("Player: no view for scene " + sceneName + " in Resources/" + ScenesFolder);
                return;
            }
            Debug.Log("Player: loading scene " + sceneName);
            GameObject sceneObject = UnityEngine.Object.Instantiate(view);
            sceneObject.name = view.name;
        }

        /// <summary>
        /// The setting that points the game's addresses at the stand-in server: every address of
        /// AppConfig's server list gets this port.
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
