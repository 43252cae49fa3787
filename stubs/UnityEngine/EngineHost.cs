// Stands in for the part of the Unity engine that runs the player: the host's controls. These are
// the only members of this stand-in not taken from the game's callers. The host (player/, tests)
// sets the folders and device values, runs frames on its own thread, and resets between runs.
//   DataPath       folder for Application.persistentDataPath (<DataPath>/persistent, PlayerPrefs.json
//                  there) and temporaryCachePath (<DataPath>/cache); default <program folder>/UserData
//   ResourcesPath  folder read by Resources.Load; default <program folder>/Resources
//   RunFrame(dt)   one frame: Start of new components, FixedUpdate steps, Update, coroutines,
//                  LateUpdate, OnGUI, WaitForEndOfFrame coroutines, then destroys
//   PressGuiButton the GUI.Button drawn with this text answers true once
//   RunUntil       frames until a condition holds (web requests finish on other threads)
//   Keyboard       the on-screen keyboard the game opened last (the host types into it)
//   QuitRequested  Application.Quit was called
//   Reset()        destroys every scene object (DontDestroyOnLoad ones too), stops coroutines,
//                  forgets the device's scheduled reminders
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        static string dataPath = Path.Combine(AppContext.BaseDirectory, "UserData");

        public static string DataPath
        {
            get { return dataPath; }
            set
            {
                dataPath = value;
                PlayerPrefs.Reload();
            }
        }

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static string Version { get; set; } = "1.0";
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int ScreenWidth { get; set; } = 1280;
        public static int ScreenHeight { get; set; } = 720;
        public static float ScreenDpi { get; set; } = 160f;
        public static int SystemMemorySize { get; set; } = 2048;
        public static string DeviceUniqueIdentifier { get; set; } = "00000000000000000000000000000000";
        public static string DeviceModel { get; set; } = "Stand-in device";

        /// <summary>Touches Input reports (none unless set) and the keys down this frame.</summary>
        public static List<Touch> Touches { get; } = new List<Touch>();
        public static HashSet<KeyCode> KeysDown { get; } = new HashSet<KeyCode>();
        public static Vector3 Acceleration { get; set; }

        /// <summary>The on-screen keyboard the game opened last: the host types into its text and sets done.</summary>
        public static TouchScreenKeyboard Keyboard { get; internal set; }

        /// <summary>Loads a scene by name (SceneManager.LoadScene): after the scene's objects not kept by
        /// DontDestroyOnLoad are destroyed, the host creates the new scene's objects here.</summary>
        public static Action<string> SceneLoader { get; set; }

        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        public static void RunFrame(float deltaTime)
        {
            Engine.RunFrame(deltaTime);
            KeysDown.Clear();
        }

        /// <summary>Presses the immediate-mode GUI button (GUI.Button) drawn with this text in the next frames' OnGUI.</summary>
        public static void PressGuiButton(string text)
        {
            GUI.pressed = text;
        }

        /// <summary>Runs frames of deltaTime until done() holds or timeoutSeconds of real time pass; true if done.
        /// Between frames it waits a little so that web requests on other threads can finish.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f, float deltaTime = 1f / 30f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                RunFrame(deltaTime);
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Sends a message (OnApplicationPause, OnApplicationQuit...) to every live MonoBehaviour that has it.</summary>
        public static void SendToAll(string methodName, object value)
        {
            Engine.SendToAll(methodName, value);
        }

        public static void Reset()
        {
            Engine.Reset();
            Application.quitRequested = false;
            PlayerPrefs.Reload();
            Touches.Clear();
            KeysDown.Clear();
            AndroidNotificationsPlugin.Reset();
            Keyboard = null;
        }
    }
}
