/*
 * Abstract base that each platform's notification backend implements. It covers device token
 * registration, remote registration and checks at startup. It also covers scheduling, cancelling
 * and retrieving local notifications, retrieving push notifications, the badge number and device
 * settings. SendPushNotification is the only concrete member, and it does not depend on the
 * platform.
 */
using System.Collections.Generic;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Unity.Notifications
{
    public abstract class PlatformNotificationWrapper
    {
        public delegate void DeviceTokenRegistrationHandler();
        public abstract event DeviceTokenRegistrationHandler deviceTokenRegistration;
        public abstract string GetDeviceToken();
        /// <summary>
        /// notificationTypes is a flags value, so several types can be requested in one call.
        /// </summary>
        public abstract void RegisterForRemoteNotifications(CasinoNotificationWrappers.CasinoPushNotificationType notificationTypes);
        public abstract void CheckForNotificationsOnStartup();
        public abstract void CancelAllScheduledLocalNotifications();
        public abstract void CancelScheduledLocalNotification(int id);
        public abstract List<CasinoLocalNotification> RetrieveLocalNotifications();
        public abstract List<CasinoPushNotification> RetrievePushNotifications();
        public abstract void ScheduleLocalNotification(CasinoLocalNotification localNotification);
        public abstract void SetAppBadgeNumber(int badgeNumber);
        public abstract Wellezo.Casino.Platform.Poker.Notifications.DeviceNotificationSettings GetDeviceNotificationSettings();

        public void SendPushNotification(CasinoPushNotification pushNotification)
        {
            var request = new PushNotificationRequest(pushNotification);
            // Send gets null for each of its three arguments, and nothing from the request is
            // returned to the caller.
            request.Send(null, null, null);
        }
    }
}
