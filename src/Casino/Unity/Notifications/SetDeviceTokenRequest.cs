/*
 * Server request "SET_DEVICE_TOKEN" that sends the current user's stored device token under
 * "token".
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Config;

namespace Wellezo.Casino.Unity.Notifications
{
    public class SetDeviceTokenRequest : EPRequest
    {
        public const string DeviceTokenRequestKey = "token";
        public const string BundleIdentifierRequestKey = "bundleId";

        public SetDeviceTokenRequest():base("SET_DEVICE_TOKEN")
        {
            // If no token is stored for the user, an empty string is sent.
            string deviceToken = LocalStorage.instance.GetStringForUser("PushNotificationDeviceTokenKey", string.Empty);
            AddParameter(DeviceTokenRequestKey, deviceToken);
        }
    }
}
