// Stand-in for the Tapjoy Unity plugin (TapjoyUnity.Tapjoy): an ad service that connects at once
// and never has content to show. Nothing is sent anywhere.
namespace TapjoyUnity
{
    public static class Tapjoy
    {
        /// <summary>
        /// Connect and SetUserID do less than the plugin does: no call reaches Tapjoy's servers.
        /// </summary>
        public delegate void OnConnectSuccessHandler();

        public delegate void OnConnectFailureHandler();

        public delegate void OnVideoStartHandler();

        public delegate void OnVideoErrorHandler(string errorMessage);

        public delegate void OnVideoCompleteHandler();

        public delegate void OnViewDidOpenHandler(int viewType);

        public delegate void OnViewDidCloseHandler(int viewType);

        public static event OnConnectSuccessHandler OnConnectSuccess;

        public static event OnConnectFailureHandler OnConnectFailure;

        public static event OnVideoStartHandler OnVideoStart;

        public static event OnVideoErrorHandler OnVideoError;

        public static event OnVideoCompleteHandler OnVideoComplete;

        public static event OnViewDidOpenHandler OnViewDidOpen;

        public static event OnViewDidCloseHandler OnViewDidClose;

        public static bool IsConnected { get; private set; }

        private static string userId;

        public static void Connect()
        {
            // This stub connects at once and raises OnConnectSuccess before returning, never
            // OnConnectFailure. The plugin contacts its servers and reports the result later.
            IsConnected = true;
            if (OnConnectSuccess != null)
            {
                OnConnectSuccess();
            }
        }

        public static void SetUserID(string id)
        {
            userId = id;
        }
    }
}
