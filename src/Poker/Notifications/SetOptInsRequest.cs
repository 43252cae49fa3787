using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.Poker.Notifications;

namespace Wellezo.Poker.Notifications
{
    /// <summary>
    /// This is a call to the services to set the notification settings for a user.
    /// </summary>
    public class SetOptInsRequest : EPRequest
    {
        /// <summary>
        /// Calls the service, setting this user's notification settings.
        /// If the device settings is null, no device settings are sent.
        /// </summary>
        /// <param name="notificationSettings"></param>
        /// <param name="deviceSettings"></param>
        public SetOptInsRequest(Dictionary<NotificationOptInType, bool> notificationSettings, DeviceNotificationSettings deviceSettings) : base("SET_OPT_IN")
        {
            // Build our opt-in notification settings.
            List<string> optInNotificationIds = new List<string>();
            // Every entry lands in exactly one list, so the service receives an explicit state for
            // each type in the dictionary.
            List<string> optOutNotificationIds = new List<string>();
            foreach (KeyValuePair<NotificationOptInType, bool> item in notificationSettings)
            {
                if (item.Value)
                {
                    optInNotificationIds.Add(((int)item.Key).ToString());
                }
                else
                {
                    optOutNotificationIds.Add(((int)item.Key).ToString());
                }
            }

            // Ids are the enum's numeric values, comma-joined. For example {1:true, 2:false,
            // 5:true} sends opt_in "1,5" and opt_out "2". An empty list still sends the parameter
            // as an empty string.
            string optInString = string.Join(",", optInNotificationIds.ToArray());
            AddParameter("opt_in", optInString);

            string optOutString = string.Join(",", optOutNotificationIds.ToArray());
            AddParameter("opt_out", optOutString);

            // Both device parameters are omitted together when deviceSettings is null.
            if (deviceSettings != null)
            {
                // Add our enabled list of settings.
                List<string> enabledSettings = ConvertSettingListToStringList(deviceSettings.GetEnabledSettings());
                string enabledParam = string.Join(",", enabledSettings.ToArray());
                AddParameter("device_enabled", enabledParam);

                // Add our disabled list of settings.
                List<string> disabledSettings = ConvertSettingListToStringList(deviceSettings.GetDisabledSettings());
                string disabledParam = string.Join(",", disabledSettings.ToArray());
                AddParameter("device_disabled", disabledParam);
            }
        }

        /// <summary>
        /// Converts each setting to its numeric enum value as a string, preserving list order.
        /// </summary>
        private List<string> ConvertSettingListToStringList(List<DeviceNotificationSettings.Settings> settings)
        {
            List<string> result = new List<string>();
            for (int i = 0, n = settings.Count; i < n; ++i)
            {
                result.Add(((int)settings[i]).ToString());
            }
            return result;
        }
    }
}
