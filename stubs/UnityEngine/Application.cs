// Stands in for the Unity engine's Application: platform, version and data folders come from
// EngineHost; OpenURL is only logged; Quit marks the app as quitting (EngineHost.QuitRequested)
// so that the host's frame loop can end.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        internal static volatile bool quitRequested;

        public static RuntimePlatform platform
        {
            get { return EngineHost.Platform; }
        }

        public static string version
        {
            get { return EngineHost.Version; }
        }

        public static bool isPlaying
        {
            // Always true in this stub. Unity gives false in the Editor outside Play mode.
            get { return true; }
        }

        public static bool isEditor
        {
            get { return EngineHost.Platform == RuntimePlatform.WindowsEditor || EngineHost.Platform == RuntimePlatform.OSXEditor || EngineHost.Platform == RuntimePlatform.LinuxEditor; }
        }

        public static NetworkReachability internetReachability
        {
            get { return EngineHost.InternetReachability; }
        }

        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        static string Folder(string name)
        {
            string path = Path.Combine(EngineHost.DataPath, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL. Unity hands it to the platform to open.
            Debug.Log("Application.OpenURL " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            if (threaded != null)
                threaded(condition, stackTrace, type);
        }
    }
}
