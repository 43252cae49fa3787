// Stands in for the shared preferences that other apps keep on an Android device, as the game's
// Java helper com.wellezo.livepoker.util.AccessSharedPreferences reads and removes them
// (readString and remove, with package, preferences and key). A value comes from the setting
// ANDROID_PREF_<key> (an environment variable); once removed it stays removed on this device (a
// mark under EngineHost.DataPath).
using System;
using System.IO;

namespace UnityEngine
{
    static class AndroidSharedPreferences
    {
        const string HelperClass = "com.wellezo.livepoker.util.AccessSharedPreferences";

        /// <summary>Answers a call of the helper class; false for any other call.</summary>
        internal static bool Answer(string className, string member, object[] args, out object result)
        {
            result = null;
            if (className != HelperClass || args == null || args.Length < 3)
                return false;
            string removedMark = Path.Combine(EngineHost.DataPath, "android-removed-prefs", args[0] + "." + args[1] + "." + args[2]);
            if (member == "readString")
            {
                result = File.Exists(removedMark) ? null : Environment.GetEnvironmentVariable("ANDROID_PREF_" + args[2]);
                return true;
            }
            if (member == "remove")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(removedMark));
                File.WriteAllText(removedMark, string.Empty);
                return true;
            }
            return false;
        }
    }
}
