#define CASINO_LOG

using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.Poker.Notifications;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Notifications
{
    /// <summary>
    /// An opt-in settings feature that gets and is capable of setting the
    /// notification opt-in settings for a given user.
    /// </summary>
    [CasinoFeature(Name)]
    public class NotificationSettings : EPRequestFeature
    {
        /// <summary>
        /// Feature name used as the CasinoFeature key and as the log channel for this class.
        /// </summary>
        public const string Name = "NotificationSettings";

        private const string DeviceNotificationSettingsLever = "feature.UnifiedClient.DeviceNotificationSettings";

        /// <summary>
        /// Local storage key for the device-level settings JSON. It is deleted rather than emptied
        /// when no device settings are known, so a load finds no key and yields null.
        /// </summary>
        private const string DeviceSettingsLocalStorageKey = "NotificationSettings_Device";
        private const string OptInsKey = "optins";
        /// <summary>
        /// Fallback value when a response entry can't be read as an int. Such an entry is treated
        /// as enum value 0.
        /// </summary>
        private const int DefaultResponseKey = 0;

        /// <summary>
        /// Current opt in settings for this user.
        /// </summary>
        private Dictionary<NotificationOptInType, bool> optInSettings;

        /// <summary>
        /// The last saved opt in settings for this user.
        /// </summary>
        private Dictionary<NotificationOptInType, bool> lastUpdateOptInSettings;

        /// <summary>
        /// The last saved device settings for this user.  This may be empty if device
        /// settings sending is not enabled.
        /// </summary>
        private DeviceNotificationSettings lastUpdateDeviceSettings;

        /// <summary>
        /// Loads the cached settings first so the feature has usable values even if the service
        /// request fails. The copy made next equals the current opt-ins, so at construction only a
        /// change in device settings can trigger a send.
        /// </summary>
        public NotificationSettings()
        {
            // Get the current locally saved settings as a fallback for
            // the request we're about to execute.
            LoadSettings(out optInSettings, out lastUpdateDeviceSettings);

            // Make a copy of our current opt in settings.
            lastUpdateOptInSettings = new Dictionary<NotificationOptInType, bool>(optInSettings);

            // Update our device settings to the database if we've modified our settings.
            UpdateSettings();
        }

        public event Action<NotificationOptInType, bool> NotificationSettingChanged;

        /// <summary>
        /// Are we currently supposed to send device level notification settings to the service?
        /// </summary>
        /// <returns></returns>
        public static bool IsDeviceSettingSendEnabled()
        {
            return CasinoApp.instance.levers.Get<bool>(DeviceNotificationSettingsLever, false);
        }

        /// <summary>
        /// Updates our remote service and local device settings.
        /// </summary>
        public void UpdateSettings()
        {
            // Check to see if we should save our settings.
            // We should skip this request if we don't need to update our settings.
            if (!ShouldUpdateSettings())
            {
                return;
            }

            // We need to update our settings.  Get our device settings if it's enabled.
            DeviceNotificationSettings deviceSettings = null;
            // Device settings are sent only when the lever is on. Otherwise the request carries
            // opt-ins alone.
            if (IsDeviceSettingSendEnabled())
            {
                deviceSettings = Singleton<CasinoNotificationManager>.instance.platformWrapper.GetDeviceNotificationSettings();
            }

            // Create our request and send the settings to the service.
            SetOptInsRequest request = new SetOptInsRequest(optInSettings, deviceSettings);
            // The saved snapshot moves forward only in the success handler. After a failure the
            // next UpdateSettings still sees the difference and sends again.
            request.Send(ValidateUpdateResponse, HandleUpdateRequestSuccess, HandleUpdateRequestFailure);
        }

        /// <summary>
        /// Determines if we should save our settings.  This is true if any of our opt-in
        /// settings are different or our local device settings are not the same as what we
        /// last saved.
        /// </summary>
        /// <returns></returns>
        private bool ShouldUpdateSettings()
        {
            // Iterate over our settings and check to make sure if we're up to date.
            foreach (KeyValuePair<NotificationOptInType, bool> item in optInSettings)
            {
                // Get the value that we last tried to save.
                bool lastUpdateValue;

                // Check to see if our last save value is different.  A type missing from
                // the last save (storage was invalid at construction) counts as different.
                if (!lastUpdateOptInSettings.TryGetValue(item.Key, out lastUpdateValue) || lastUpdateValue != item.Value)
                {
                    return true;
                }
            }

            // Check our device settings.
            DeviceNotificationSettings currentSettings = Singleton<CasinoNotificationManager>.instance.platformWrapper.GetDeviceNotificationSettings();

            // A null result from the platform never counts as a device change, so only opt-in
            // differences can trigger an update then.
            if (currentSettings != null)
            {
                // Assume equality overrides on these objects.
                return !currentSettings.Equals(lastUpdateDeviceSettings);
            }

            return false;
        }

        private bool ValidateUpdateResponse(EPResponse response)
        {
            return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        /// <summary>
        /// The last-saved snapshots are left untouched on failure, so the pending change is retried
        /// by the next UpdateSettings call.
        /// </summary>
        private void HandleUpdateRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Set Opt In Request Failed with errorCode={0}", response.errorCode);

            // An error occurred.  Well, just assume we're out of date.
            // We keep the same data saved as what we previously thought was correct.
        }

        /// <summary>
        /// Called when we successfully update our settings remotely.
        /// </summary>
        /// <param name="response"></param>
        private void HandleUpdateRequestSuccess(EPResponse response)
        {
            Singleton<Log>.instance.Channel(Name, "Set Opt In Request Succeeded");

            // Copy our settings to the remote.
            lastUpdateOptInSettings = new Dictionary<NotificationOptInType, bool>(optInSettings);

            // Update our local device settings.
            lastUpdateDeviceSettings = Singleton<CasinoNotificationManager>.instance.platformWrapper.GetDeviceNotificationSettings();
        }

        /// <summary>
        /// Returns true if we should receive the opt in notification type.
        /// </summary>
        /// <returns></returns>
        public bool GetNotificationSetting(NotificationOptInType notificationType)
        {
            // Throws KeyNotFoundException if the type was never loaded. All enum values are
            // present only when local storage was valid at construction, or after HandleSuccess.
            return optInSettings[notificationType];
        }

        /// <summary>
        /// Sets the opt in notification type.  Setting this will
        /// cause the notification opt in type to be saved inside local storage or
        /// on the service.
        /// </summary>
        public void SetNotificationSetting(NotificationOptInType notificationType, bool shouldReceive)
        {
            // This only writes local storage and raises the event. Nothing is sent to the service
            // until UpdateSettings runs.
            bool currentSetting = optInSettings[notificationType];
            if (currentSetting != shouldReceive)
            {
                optInSettings[notificationType] = shouldReceive;

                // Update our settings to local storage.  This will
                // still maintain the state even if the user doesn't want to
                // receive opt-ins
                SaveSettings();

                // Inform any UI that may be watching for changes that the setting
                // has changed.  This is useful in case the Opt-In was set from a location
                // other than UI.  It's also useful for live updating UI.
                if (NotificationSettingChanged != null)
                {
                    NotificationSettingChanged(notificationType, shouldReceive);
                }
            }
        }

        /// <summary>
        /// Retrieves the current notification settings for this user.
        /// </summary>
        /// <returns></returns>
        protected override EPRequest GetRequest()
        {
            return new GetOptInsRequest();
        }

        /// <summary>
        /// Returning false routes to HandleFailure, which keeps the locally loaded settings.
        /// </summary>
        protected override bool ValidateResponse(EPResponse response)
        {
            // Note that we actually only care if we failed to get a good response,
            // we can just use local storage in that event.
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }
            
            CheckableDictionary details = response.GetResultDictionary();
            if (!details.Contains(OptInsKey))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts opt in array index values into enums.
        /// </summary>
        /// <param name="response"></param>
        protected override void HandleSuccess(EPResponse response)
        {
            // Clear all of our current settings.
            foreach (NotificationOptInType value in Enum.GetValues(typeof(NotificationOptInType)))
            {
                optInSettings[value] = false;
            }
            
            CheckableDictionary resultDictionary = response.GetResultDictionary();

            CheckableList receivedOptInNotificationIds = resultDictionary.GetArrayCheckable<CheckableList>(OptInsKey);
            
            // Set the correct states from the response.
            for (int i = 0; i < receivedOptInNotificationIds.Count; ++i)
            {
                NotificationOptInType optInNotification = (NotificationOptInType)receivedOptInNotificationIds.GetInt(i, DefaultResponseKey);

                Singleton<Log>.instance.Channel(Name, "Checking response key=\"{0}\"", optInNotification);

                if (!optInSettings.ContainsKey(optInNotification))
                {
                    // This shouldn't happen since we explicitly specify the response from the
                    // request itself, but this would happen if the request and the enum were
                    // handled improperly server-side and didn't match.
                    Singleton<Log>.instance.Warning("{0}: Found unhandled Opt-In setting=\"{1}\"", Name, optInNotification);
                    continue;
                }
                else
                {
                    optInSettings[optInNotification] = true;
                    Singleton<Log>.instance.Channel(Name, "Enabled PN option response key=\"{0}\"", optInNotification);
                }
            }

            // Force an update of our local device settings when configuring this opt in setting.
            lastUpdateDeviceSettings = Singleton<CasinoNotificationManager>.instance.platformWrapper.GetDeviceNotificationSettings();

            // Update our publically saved settings.
            SaveSettings();

            // Finish our initialization.
            FinishInitialization(true);
        }

        protected override void HandleFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("{0}: Response unsuccessful with code={1}, using saved settings", Name, response.errorCode);

            // In this failed scenario, we already have the locally cached opt in settings, so
            // we know about the current settings we'd need to send to the service.
            // We could just as easily continue off of our opt-in dictionary which is already
            // filled from locally saved settings.
            SaveSettings();

            // Finish our initialization despite the failure.
            FinishInitialization(true);
        }

        private void SaveSettings()
        {
            // Save our settings to local storage.
            ILocalStorage localStorage = LocalStorage.instance;

            // Save our remote settings to local storage.
            foreach (NotificationOptInType value in Enum.GetValues(typeof(NotificationOptInType)))
            {
                localStorage.SetBoolForUser(GetStorageKeyForNotificationOptIn(value), optInSettings[value]);
            }

            // Save our device level settings to local storage.
            if (lastUpdateDeviceSettings != null)
            {
                string deviceSettingsData = lastUpdateDeviceSettings.ToJson();
                localStorage.SetStringForUser(DeviceSettingsLocalStorageKey, deviceSettingsData);
            }
            else
            {
                // ensure the disabled state is stored.
                localStorage.DeleteKeyForUser(DeviceSettingsLocalStorageKey);
            }
        }

        private void LoadSettings(out Dictionary<NotificationOptInType, bool> optInSettings, out DeviceNotificationSettings deviceSettings)
        {
            // Set up the default constructor level settings.
            optInSettings = new Dictionary<NotificationOptInType, bool>();
            deviceSettings = null;

            // Load our remote settings from local storage.
            foreach (NotificationOptInType value in Enum.GetValues(typeof(NotificationOptInType)))
            {
                if (LocalStorage.IsInstanceValid())
                {
                    // A type with no saved value defaults to opted in. Opt-ins are only read when
                    // storage is valid; otherwise the dictionary stays empty.
                    optInSettings[value] = LocalStorage.instance.GetBoolForUser(GetStorageKeyForNotificationOptIn(value), true);
                }
            }

            // Load our local device settings.
            if (LocalStorage.IsInstanceValid() && LocalStorage.instance.HasKeyForUser(DeviceSettingsLocalStorageKey))
            {
                string data = LocalStorage.instance.GetStringForUser(DeviceSettingsLocalStorageKey);
                lastUpdateDeviceSettings = DeviceNotificationSettings.FromJson(data);
            }
        }

        /// <summary>
        /// Keys use the enum's numeric value, e.g. value 3 gives "NotificationSettings_3".
        /// Renumbering the enum would orphan saved values.
        /// </summary>
        private string GetStorageKeyForNotificationOptIn(NotificationOptInType optInType)
        {
            return string.Format("NotificationSettings_{0}", (int)optInType);
        }
    }
}
