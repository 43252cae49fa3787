using UnityEngine;

namespace Wellezo.Casino.Utility.DeviceInformation
{
    /// <summary>
    /// A device, as every request describes it, and the device the game runs on: currentDevice is
    /// picked by the engine's platform the first time it is asked (an AndroidDevice on Android, a
    /// DeviceBase elsewhere).
    /// </summary>
    public abstract class DeviceInfo
    {
        private static DeviceBase device;
        private static OperatingSystemInfo operatingSystem;

        public static DeviceBase currentDevice
        {
            get
            {
                if (device == null)
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        device = new AndroidDevice();
                    }
                    else
                    {
                        device = new DeviceBase();
                    }
                }
                return device;
            }
        }

        public static OperatingSystemInfo currentOperatingSystem
        {
            get
            {
                if (operatingSystem == null)
                {
                    operatingSystem = new OperatingSystemInfo();
                }
                return operatingSystem;
            }
        }

        public abstract DeviceBase.PlatformId platformId { get; }

        public abstract DeviceBase.CarrierId carrierId { get; }

        public abstract float appVersion { get; }

        public abstract string resolutionSize { get; }

        public abstract string deviceModel { get; }

        public abstract string uniqueDeviceId { get; }

        public abstract string advertisementId { get; }

        public abstract int GetSystemMemory();
    }

    /// <summary>
    /// The operating system, as the engine reports it.
    /// </summary>
    public class OperatingSystemInfo
    {
        public string osVersion
        {
            get { return SystemInfo.operatingSystem; }
        }

        public bool IsIos()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer;
        }
    }
}
