/*
 * Server request "SET_WPNS_DEVICE_TOKEN" that sends the current user's stored device token under
 * "token". It reads the same storage key as SetDeviceTokenRequest.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Config;

namespace Wellezo.Casino.Unity.Notifications
{
    public class SetWindowsDeviceTokenRequest : EPRequest
    {
        public const string DeviceTokenRequestKey = "token";
        public const string BundleIdentifierRequestKey = "bundleId";

        public SetWindowsDeviceTokenRequest(): base("SET_WPNS_DEVICE_TOKEN")
        {
            string deviceToken = LocalStorage.instance.GetStringForUser("PushNotificationDeviceTokenKey",string.Empty);
            AddParameter(DeviceTokenRequestKey, deviceToken);
        }
    }
}
