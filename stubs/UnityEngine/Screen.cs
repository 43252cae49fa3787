// Stands in for the Unity engine's Screen and SystemInfo: sizes and device values the host may set
// through EngineHost; nothing is shown.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return EngineHost.ScreenWidth; }
        }

        public static int height
        {
            get { return EngineHost.ScreenHeight; }
        }

        public static float dpi
        {
            get { return EngineHost.ScreenDpi; }
        }

        /// <summary>
        /// Setting these only stores the value in this stub, while Unity applies the sleep timeout
        /// and orientation to the device.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class SystemInfo
    {
        public static int systemMemorySize
        {
            get { return EngineHost.SystemMemorySize; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return EngineHost.DeviceUniqueIdentifier; }
        }

        public static string deviceModel
        {
            get { return EngineHost.DeviceModel; }
        }

        public static string operatingSystem
        {
            // Gives .NET's OS description, which is worded differently from Unity's string.
            get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; }
        }
    }
}
