using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Notifications
{
    /// <summary>
    /// Listener that gets notified by the native notification system about new messages and registration events.
    /// </summary>
    public class NativeNotificationListener : Behavior
    {
        /// <summary>
        /// Log channel shared by every message in this listener.
        /// </summary>
        public const string Channel = "NativeNotificationListener";

        private AndroidNotificationManager androidNotificationManager;

        /// <summary>
        /// Kept across scene loads so native callbacks still find this object after a scene change.
        /// </summary>
        public void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Cancels next-frame callbacks queued by this object so none run after it is gone.
        /// </summary>
        public void OnDestroy()
        {
            CasinoUtility.CancelInvokeByRequester(this);
        }

        /// <summary>
        /// Must be called before any native event arrives, since every handler below uses the
        /// manager without a null check.
        /// </summary>
        public void SetAndroidNotificationManager(AndroidNotificationManager androidNotificationManager)
        {
            this.androidNotificationManager = androidNotificationManager;
        }

        /// <summary>
        /// Registration request to the native notification framework succeeded.
        /// </summary>
        /// <param name="registrationId">Registration ID.</param>
        public void RegistrationSucceeded(string registrationId)
        {
            // Unlike the other handlers, registration is forwarded on the next frame, so the
            // manager field is read when the deferred call runs, not at arrival.
            CasinoUtility.InvokeOnNextFrame(this, delegate
            {
                Log.instance.Channel(Channel, "Listener receieved registration id: " + registrationId);
                this.androidNotificationManager.RegistrationSucceeded(registrationId);
            });
        }

        /// <summary>
        /// Registration request to the native notification framework failed.
        /// </summary>
        /// <param name="error">Error message.</param>
        public void RegistrationFailed(string error)
        {
            // Forwarded immediately, in the same frame the failure is reported.
            Log.instance.Channel(Channel, "Listener received registration error: " + error);
            androidNotificationManager.RegistrationFailed(error);
        }

        /// <summary>
        /// Received a new remote push notification.
        /// </summary>
        /// <param name="json">
        /// JSON representation of received push notification.
        /// The JSON should contain an "android" node that will be extracted by the Casino.Platform.Android framework.
        /// </param>
        public void HandlePushNotification(string json)
        {
            // The raw JSON is forwarded unparsed; the manager extracts the "android" node itself.
            Log.instance.Channel(Channel, "Listener received push notification: " + json);
            //Inform the Android Game Side Notification Manager of the nofication
            this.androidNotificationManager.PushNotificationReceived(json);
        }

        /// <summary>
        /// Call AppStartedByPushNotification with json payload if the app starts by a push notification
        /// </summary>
        /// <param name="json">
        /// JSON representation of received push notification.
        /// The JSON should contain an "android" node that will be extracted by the Casino.Platform.Android framework.
        /// </param>
        public void AppStartedByPushNotification(string json)
        {
            Log.instance.Channel(Channel, "Listener notified app started by push notification: " + json);
            // Called instead of HandlePushNotification when the push launched the app.
            this.androidNotificationManager.AppStartedByPushNotification(json);
        }


        /// <summary>
        /// Received a new local push notification or deeplink from a local push.
        /// </summary>
        /// <param name="json">
        /// JSON representation of received push notification.
        /// </param>
        public void HandleLocalNotification(string json)
        {
            Log.instance.Channel(Channel, "Listener received local notification: " + json);
            //Inform the Android Game Side Notification Manager of the nofication
            this.androidNotificationManager.LocalNotificationReceived(json);
        }

        /// <summary>
        /// Call AppStartedByLocalNotification with json payload if the app starts by a local notification or is relaunched after receiving notification while the app is in foreground
        /// </summary>
        /// <param name="json">
        /// JSON representation of received push notification.
        /// </param>
        public void AppStartedByLocalNotification(string json)
        {
            Log.instance.Channel(Channel, "Listener notified app started by local notification: " + json);
            // Also covers a relaunch after a notification arrived while the app was in the
            // foreground.
            this.androidNotificationManager.AppStartedByLocalNotification(json);
        }
    }
}
