/*
 * Thin wrappers over Unity's Application that answer at run time, not through compile-time
 * symbols, which player the game is running in.
 */
using UnityEngine;

namespace Wellezo.Casino.Utility.Compilation
{
    /// <summary>
    /// Which platform the game runs on, from Application.platform.
    /// </summary>
    public static class CompilationUtilites
    {
        public static bool IsEditor()
        {
            // Uses isEditor instead of the platform value, so it is true in the Editor on any
            // desktop system. The player checks below are false there, because the Editor reports
            // its own editor platforms.
            return Application.isEditor;
        }

        public static bool IsAndroid()
        {
            return Application.platform == RuntimePlatform.Android;
        }

        public static bool IsIos()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer;
        }

        public static bool IsWindows()
        {
            return Application.platform == RuntimePlatform.WindowsPlayer;
        }
    }
}
