using System.Collections.Generic;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.UI.Tracking
{
    /// <summary>
    /// What the attribution tracking uses when the server says nothing else: the level-ups that
    /// count as events (lever UserAcquisitionLevels overrides it) and the device's platform
    /// parameters.
    /// </summary>
    public class UserAcquisitionDefaults
    {
        /// <summary>
        /// Level (as text) to the event reported when the player reaches it.
        /// </summary>
        public static readonly Dictionary<string, object> LevelToEventMapping = new Dictionary<string, object>
        {
            { "2", "level_2" },
            { "5", "level_5" },
            { "10", "level_10" },
            { "20", "level_20" },
        };

        public Dictionary<string, string> GetPlatformParameters()
        {
            DeviceBase device = DeviceInfo.currentDevice;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["platform"] = device.platformId.ToString();
            parameters["store"] = device.carrierId.ToString();
            parameters["bundleId"] = device.bundleId;
            return parameters;
        }
    }
}
