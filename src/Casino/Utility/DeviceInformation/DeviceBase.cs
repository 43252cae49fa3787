using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Wellezo.Casino.Utility.DeviceInformation
{
    /// <summary>
    /// What the requests and the tracking send about the device: values read from the engine
    /// (SystemInfo, Application, Screen) and from the host. Platforms with more to say derive from
    /// it (AndroidDevice).
    /// </summary>
    public class DeviceBase : DeviceInfo
    {
        /// <summary>
        /// The numbers go to the server as platformid and, but for the iPad, to the SDK as its
        /// ZDKClientID.
        /// </summary>
        public enum PlatformId
        {
            Unknown = 0,
            Iphone = 1,
            Ipad = 2,
            Android = 3,
            KindleTablet = 4,
            Windows = 5,
            Editor = 6,
        }

        /// <summary>
        /// The store the app was installed from; sent as carrier.
        /// </summary>
        public enum CarrierId
        {
            None = 0,
            Google = 1,
            Amazon = 2,
            Apple = 3,
            Microsoft = 4,
        }

        public class LocaleChangedEventArgs : EventArgs
        {
            public LocaleChangedEventArgs(string newLocale)
            {
                this.newLocale = newLocale;
            }

            public string newLocale { get; private set; }
        }

        private string lastLocale;

        /// <summary>
        /// Raised when a read of deviceLocale finds the system locale changed since the last read.
        /// </summary>
        public event EventHandler<LocaleChangedEventArgs> localeChanged;

        /// <summary>
        /// The engine's version string as a number ("1.23" gives 1.23); 0 when it is not a number.
        /// </summary>
        public override float appVersion
        {
            get
            {
                float version;
                if (float.TryParse(Application.version, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                {
                    return version;
                }
                Singleton<Log>.instance.Error("DeviceBase.appVersion could not read Application.version={0}", Application.version);
                return 0f;
            }
        }

        /// <summary>
        /// The running program's identity (the engine stand-in has no application identifier).
        /// </summary>
        public string bundleId
        {
            get
            {
                Assembly program = Assembly.GetEntryAssembly();
                return program == null ? string.Empty : program.GetName().Name;
            }
        }

        /// <summary>
        /// The system's language and region ("en-US").
        /// </summary>
        public string deviceLocale
        {
            get
            {
                string locale = CultureInfo.CurrentUICulture.Name;
                if (lastLocale != null && lastLocale != locale)
                {
                    EventHandler<LocaleChangedEventArgs> handler = localeChanged;
                    lastLocale = locale;
                    if (handler != null)
                    {
                        handler(this, new LocaleChangedEventArgs(locale));
                    }
                }
                lastLocale = locale;
                return locale;
            }
        }

        public string deviceOS
        {
            get { return SystemInfo.operatingSystem; }
        }

        public override string deviceModel
        {
            get { return SystemInfo.deviceModel; }
        }

        public string deviceName
        {
            get { return System.Environment.MachineName; }
        }

        public override string uniqueDeviceId
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        /// <summary>
        /// The id of the first method: the MD5 hash (hex) of the system's device id.
        /// </summary>
        public string oldIpId
        {
            get
            {
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier ?? string.Empty));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        /// <summary>
        /// No advertising service runs here, so there is no advertising id: empty.
        /// </summary>
        public override string advertisementId
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Address of the first working network interface that has one; empty when none has.
        /// </summary>
        public string macAddress
        {
            get
            {
                try
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        {
                            continue;
                        }
                        byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();
                        if (address.Length > 0)
                        {
                            return BitConverter.ToString(address).Replace('-', ':');
                        }
                    }
                }
                catch (NetworkInformationException e)
                {
                    Singleton<Log>.instance.Warning("DeviceBase.macAddress could not list the network interfaces: {0}", e.Message);
                }
                return string.Empty;
            }
        }

        public override PlatformId platformId
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer:
                        return PlatformId.Iphone;
                    case RuntimePlatform.Android:
                        return PlatformId.Android;
                    case RuntimePlatform.WindowsPlayer:
                        return PlatformId.Windows;
                    case RuntimePlatform.WindowsEditor:
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.LinuxEditor:
                        return PlatformId.Editor;
                    default:
                        return PlatformId.Unknown;
                }
            }
        }

        public override CarrierId carrierId
        {
            get
            {
                switch (platformId)
                {
                    case PlatformId.Iphone:
                    case PlatformId.Ipad:
                        return CarrierId.Apple;
                    case PlatformId.Windows:
                        return CarrierId.Microsoft;
                    default:
                        return CarrierId.None;
                }
            }
        }

        /// <summary>
        /// Screen size in pixels, "1280x720".
        /// </summary>
        public override string resolutionSize
        {
            get { return screenWidthPixels.ToString(CultureInfo.InvariantCulture) + "x" + screenHeightPixels.ToString(CultureInfo.InvariantCulture); }
        }

        public int screenWidthPixels
        {
            get { return Screen.width; }
        }

        public int screenHeightPixels
        {
            get { return Screen.height; }
        }

        /// <summary>
        /// 0 when the engine does not know the screen's density.
        /// </summary>
        public double screenWidthInches
        {
            get { return Screen.dpi > 0f ? Screen.width / (double)Screen.dpi : 0d; }
        }

        public double screenHeightInches
        {
            get { return Screen.dpi > 0f ? Screen.height / (double)Screen.dpi : 0d; }
        }

        /// <summary>
        /// Memory in megabytes.
        /// </summary>
        public override int GetSystemMemory()
        {
            return SystemInfo.systemMemorySize;
        }

        public bool IsAppUsingWifi()
        {
            return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        public bool IsAppUsingDataNetwork()
        {
            return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
        }

        /// <summary>
        /// "wifi", "cellular" or "none", for tracking.
        /// </summary>
        public string GetConnectionType()
        {
            if (IsAppUsingWifi())
            {
                return "wifi";
            }
            if (IsAppUsingDataNetwork())
            {
                return "cellular";
            }
            return "none";
        }

        /// <summary>
        /// The store page where the player rates the app; empty where there is no store.
        /// </summary>
        public virtual string getRateAppUrl()
        {
            return string.Empty;
        }
    }
}
