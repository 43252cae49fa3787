using System;
using System.Collections.Generic;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Platform.Poker.Notifications
{
    /// <summary>
    /// Which kinds of notification the device lets the game show. Two instances are equal when
    /// the same kinds are enabled, so a change of the device settings can be told from the last
    /// ones sent. Stored as JSON, for example {"Alert":true,"Badge":false,"Sound":true}.
    /// </summary>
    public class DeviceNotificationSettings
    {
        public enum Settings
        {
            Alert,
            Badge,
            Sound
        }

        private readonly HashSet<Settings> enabledSettings;

        public DeviceNotificationSettings(IEnumerable<Settings> enabled)
        {
            enabledSettings = enabled == null ? new HashSet<Settings>() : new HashSet<Settings>(enabled);
        }

        public bool IsEnabled(Settings setting)
        {
            return enabledSettings.Contains(setting);
        }

        /// <summary>
        /// In the order of the enum.
        /// </summary>
        public List<Settings> GetEnabledSettings()
        {
            return GetSettings(true);
        }

        public List<Settings> GetDisabledSettings()
        {
            return GetSettings(false);
        }

        public string ToJson()
        {
            var data = new Dictionary<string, object>();
            foreach (Settings setting in Enum.GetValues(typeof(Settings)))
            {
                data[setting.ToString()] = IsEnabled(setting);
            }
            return Json.Serialize(data);
        }

        /// <summary>
        /// Returns null for text that is not a JSON object. A setting missing from it counts as
        /// disabled.
        /// </summary>
        public static DeviceNotificationSettings FromJson(string json)
        {
            var data = string.IsNullOrEmpty(json) ? null : Json.Deserialize(json) as Dictionary<string, object>;
            if (data == null)
            {
                Singleton<Log>.instance.Warning("DeviceNotificationSettings.FromJson could not read json={0}", json);
                return null;
            }

            var enabled = new List<Settings>();
            foreach (Settings setting in Enum.GetValues(typeof(Settings)))
            {
                object value;
                if (data.TryGetValue(setting.ToString(), out value) && value is bool && (bool)value)
                {
                    enabled.Add(setting);
                }
            }
            return new DeviceNotificationSettings(enabled);
        }

        public override bool Equals(object obj)
        {
            DeviceNotificationSettings other = obj as DeviceNotificationSettings;
            return other != null && enabledSettings.SetEquals(other.enabledSettings);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (Settings setting in enabledSettings)
            {
                hash |= 1 << (int)setting;
            }
            return hash;
        }

        private List<Settings> GetSettings(bool enabled)
        {
            var result = new List<Settings>();
            foreach (Settings setting in Enum.GetValues(typeof(Settings)))
            {
                if (IsEnabled(setting) == enabled)
                {
                    result.Add(setting);
                }
            }
            return result;
        }
    }
}
