/*
 * Runs Android runtime permission requests through a native Java helper class and the current
 * Unity activity, handling one request at a time. TryRequestPermission either answers at once or
 * starts a native request and records the permission and callback. OnRequestPermissionsResult and
 * OnRationaleDismissed receive the native replies as strings. When a rationale is enabled, a
 * denial shows it once and asks again after it is dismissed. The final result goes to every
 * callback gathered while the request was pending.
 */
using UnityEngine;

namespace Wellezo.Casino.Utility {
    public class AndroidPermissionManager : Wellezo.Casino.Unity.BehaviorSingleton<AndroidPermissionManager> {
        public enum AndroidPermission {
            /// <summary>
            /// The numeric value is what is passed to the native side, so it must match the
            /// numbering the Java class expects.
            /// </summary>
            GET_ACCOUNTS = 0
        }

        private const string NativePluginClass = "com.wellezo.unifiedclient.application.DangerousPermissionManager";
        private const string PermissionResponseGranted = "PERMISSION_GRANTED";

        private AndroidPermission currentRequestPermission;
        private System.Action<bool> currentRequestCallback;
        private bool requestInFlight;

        /// <summary>
        /// Set only by TryRequestPermissionWithRationale, and cleared after the rationale is shown
        /// once, so a second denial ends the request.
        /// </summary>
        private bool shouldTryShowRationale;
        private string rationaleTitle;
        private string rationaleBody;
        private string rationaleButton;

        private AndroidJavaObject currentActivity;
        private AndroidJavaClass nativePermissionManager;

        public AndroidPermissionManager() {
            nativePermissionManager = new AndroidJavaClass(NativePluginClass);

            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        }

        public void TryRequestPermissionWithRationale(AndroidPermission permission, System.Action<bool> callback, string title, string body, string button) {
            shouldTryShowRationale = true;
            rationaleTitle = title;
            rationaleBody = body;
            rationaleButton = button;

            TryRequestPermission(permission, callback);
        }

        public void TryRequestPermission(AndroidPermission permission, System.Action<bool> callback) {
            // While a request is pending, later callbacks join the delegate and receive the same
            // result. Their permission argument is ignored.
            if (requestInFlight) {
                currentRequestCallback += callback;
                return;
            }

            // If the native side reports that no request is needed, the callback gets true at once
            // and no pending state is recorded.
            if (!ShouldRequestPermission(permission)) {
                callback(true);
                return;
            }

            requestInFlight = true;
            currentRequestPermission = permission;
            currentRequestCallback = callback;
            RequestPermission();
        }

        private bool ShouldRequestPermission(AndroidPermission permission) {
            return requestInFlight == false && nativePermissionManager.CallStatic<bool>("ShouldRequestPermission", currentActivity, (int)permission);
        }

        private void RequestPermission() {
            nativePermissionManager.CallStatic("RequestPermission", currentActivity, (int)currentRequestPermission);
        }

        private void OnRequestPermissionsResult(string response) {
            // Only the exact "PERMISSION_GRANTED" string counts as granted; any other response is
            // treated as a denial.
            bool permGranted = response == PermissionResponseGranted;

            if (!permGranted && ShouldShowRationale(currentRequestPermission)) {
                // The request stays pending while the rationale is shown, and the callbacks are
                // not invoked yet.
                ShowRationale();
                shouldTryShowRationale = false;
            } else {
                requestInFlight = false;
                currentRequestCallback.Invoke(permGranted);
            }
        }

        private bool ShouldShowRationale(AndroidPermission permission) {
            return shouldTryShowRationale && nativePermissionManager.CallStatic<bool>("ShouldShowRationale", currentActivity, (int)permission);
        }

        private void ShowRationale() {
            nativePermissionManager.CallStatic("ShowRationale", currentActivity, rationaleTitle, rationaleBody, rationaleButton);
        }

        private void OnRationaleDismissed(string response) {
            // The response text is ignored. Dismissing the rationale always asks again for the
            // same stored permission.
            RequestPermission();
        }
    }
}
