/*
 * Settings popup that, while it exists, registers five named destinations with the shared poker
 * router. Each handler closes the popup at once and then opens an external page with
 * Application.OpenURL. Four destinations read their address from a string lever. The
 * customer-service one builds its address from a lever plus user and device query parameters.
 * Showing the popup records a view counter tagged lobby or table, and dismissing it tells the
 * notification settings child to apply its settings. Destinations are added in Start and removed
 * in OnDestroy, so routing to them works only while this popup is alive.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Popups
{
    public class SettingsMenu : Popup
    {
        /// <summary>
        /// The same constants are passed to AddDestination in Start and to RemoveDestination in
        /// OnDestroy, so each registration has a matching removal.
        /// </summary>
        private const string PrivacyPolicyDestination   = "PrivacyPolicy";
        private const string TermsOfServiceDestination  = "ToS";
        private const string ForumsDestination          = "VisitForums";
        private const string CustomerServiceDestination = "CustomerService";
        private const string RandomCertificationDestination = "Certification";

        private const string CustomerServicePopupName = "CSWebViewPopup";

        /// <summary>
        /// Child menu whose UpdateSettings is called each time this popup is dismissed.
        /// </summary>
        [RequireField][SerializeField] private NotificationSettingsMenu notificationSettingsMenu;

        public override void Start()
        {
            base.Start();

            // Ties each destination name to a handler on this instance; a request for "ToS", for
            // example, then calls GoToTos.
            PokerRouter router = Singleton<PokerRouter>.instance;
            router.AddDestination(PrivacyPolicyDestination,   GoToPrivacyPolicy);
            router.AddDestination(TermsOfServiceDestination,  GoToTos);
            router.AddDestination(ForumsDestination,          GoToForums);
            router.AddDestination(CustomerServiceDestination, GoToCustomerService);
            router.AddDestination(RandomCertificationDestination, GoToRngCertification);
        }

        public override void OnDestroy()
        {
            // Removal mirrors Start and runs before base.OnDestroy, so the router stops pointing
            // at this popup's handlers as it is torn down.
            PokerRouter router = Singleton<PokerRouter>.instance;
            router.RemoveDestination(PrivacyPolicyDestination);
            router.RemoveDestination(TermsOfServiceDestination);
            router.RemoveDestination(ForumsDestination);
            router.RemoveDestination(CustomerServiceDestination);
            router.RemoveDestination(RandomCertificationDestination);

            base.OnDestroy();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            // Room id 1 is treated as the lobby; any other room id tags the view counter as coming
            // from a table.
            var isLobby = Singleton<SmartfoxConnectionManager>.instance.activeSession.roomId == 1;
            Singleton<ZTrackPhpWrapper>.instance.AppendCounterSample("player", null, "settings", isLobby ? "lobby" : "table", null, null, "view", null, ZTrackPhpWrapper.DefaultTimestamp, 10);
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        public override void BackButtonPressed()
        {
            // PlayMaker sees the back press first; the popup dismisses itself only when no
            // PlayMaker handler reports that it took the press.
            bool playMakerConsumedPress = base.NotifyPlayMakerBackButtonPressed();

            if (!playMakerConsumedPress)
            {
                Dismiss();
            }
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // Applies the notification choices made while the popup was open.
            notificationSettingsMenu.UpdateSettings();
            return PopupDismissedEventArgs.EmptyInstance;
        }

        private void GoToPrivacyPolicy(string destination, object data)
        {
           // Each destination handler closes the popup immediately, without a dismiss animation
           // step, before sending the user out to the browser.
           DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
           GoToUrlLever(destination, "feature.UnifiedClient.privacypolicyurl");
        }

        private void GoToTos(string destination, object data)
        {
           DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
           GoToUrlLever(destination, "feature.UnifiedClient.tosurl");
        }

        private void GoToForums(string destination, object data)
        {
           DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
           GoToUrlLever(destination, "feature.UnifiedClient.forumsurl");
        }

        /// <summary>
        /// Builds its address through GetCustomerSupportUrl rather than GoToUrlLever, so the user
        /// and device query parameters are added before the page opens.
        /// </summary>
        private void GoToCustomerService(string destination, object data)
        {
           DismissWithAction(Popup.PopupDismissAction.DismissImmediately);

           var customerSupportUrl = GetCustomerSupportUrl();
           Application.OpenURL(customerSupportUrl);
        }

        /// <summary>
        /// Returns the customer support url based on the 'supporturl' lever.
        /// It also appends the standard URL parameters for GET to the customer support url.
        /// The standard URL parameters for GET are:
        ///     sn, uid, gameusername, fn, ln, deviceid, devicemake, devicemodel, clientos, locale, gameid.
        /// </summary>

        private string GetCustomerSupportUrl()
        {
            var supportUrl = CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.supporturl");
            UrlBuilder urlBuilder = new UrlBuilder(supportUrl);

            User user = CasinoApp.instance.user;
            // User parameters are added only for a logged-in user that has user data; otherwise
            // the address carries only the device parameters and gameid.
            if ((user != null) && user.IsLoggedIn() && (user.userData != null))
            {
                UserData userData = user.userData;
                urlBuilder.SetUrlParameter("sn", userData.snid.snid.ToString());
                urlBuilder.SetUrlParameter("uid", userData.uid.uid);
                urlBuilder.SetUrlParameter("gameusername", userData.fullName);
                urlBuilder.SetUrlParameter("fn", userData.firstName);
                urlBuilder.SetUrlParameter("ln", userData.lastName);
            }

            // Device parameters are added on every call, whether or not a user is logged in.
            var deviceInfo = DeviceInfo.currentDevice;
            urlBuilder.SetUrlParameter("deviceid", deviceInfo.uniqueDeviceId);
            urlBuilder.SetUrlParameter("devicemake", deviceInfo.platformId.ToString());
            urlBuilder.SetUrlParameter("devicemodel", deviceInfo.deviceModel);
            urlBuilder.SetUrlParameter("clientos", deviceInfo.deviceOS);
            urlBuilder.SetUrlParameter("locale", deviceInfo.deviceLocale);
            urlBuilder.SetUrlParameter("gameid", "1"); // 1 is the Poker Game ID for GET
            return urlBuilder.ToString();
        }

        private void GoToRngCertification(string destination, object data)
        {
           DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
           GoToUrlLever(destination, "feature.UnifiedClient.certificationUrl");
        }

        private void GoToUrlLever(string destination, string urlLever)
        {
          // The lever is read when navigation happens, not when the destination is registered, so
          // the current lever value is used.
          string url = CasinoApp.instance.levers.Get<string>(urlLever);

          // If no url, then early out
          if (string.IsNullOrEmpty(url))
          {
             Log.instance.Error("SettingsMenu.GoToUrlLever encountered invalid url for lever={0} for destination={1}, aborting", urlLever, destination);
             return;
          }

          // Write a debug line indicating the destination and url
          Log.instance.Channel("SettingsMenu", "Navigating to url={0} for destination={1}", url, destination);

          // Send the user to the url
          Application.OpenURL(url);
        }
    }
}
