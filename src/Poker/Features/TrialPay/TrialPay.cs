/*
 * Exposes a TrialPay offer wall as an instant feature driven by server levers. Init registers an
 * "OfferWall" destination on the PokerRouter so routed navigation can open the wall, and Dispose
 * removes it again. The eligibility, grant, reason and vendor properties re-read their levers on
 * every access, so they follow the latest lever values. Opening the wall logs a view counter,
 * checks device, user and user data, then gives the TrialPay client the user's zid and vendor
 * settings before launching it. The lobby grant path shows a reward popup and passes this feature
 * to that popup's dialog once it loads.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.CoreFeatures.Core;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.Features.TrialPay
{
    [CasinoFeature("feature.UnifiedClient.TrialPay")]
    public class TrialPay : InstantFeature
    {
        public const string Channel = "TrialPay";
        public const string Name = "feature.UnifiedClient.TrialPay";

        public const string EligibleLever = "trialpay.eligible";
        public const string GrantLever = "trialpay.grant";
        public const string ReasonLever = "trialpay.reason";
        public const string VendorIdentifierLever = "trialpay.vic";
        public const string VendorCurrencyLever = "trialpay.vicCur";

        private const string OfferWallDestination = "OfferWall";

        /// <summary>
        /// Each of these three properties queries the levers on every read; when a lever is absent
        /// they fall back to false, 0 and null respectively.
        /// </summary>
        public bool eligible { get { return CasinoApp.instance.levers.Get<bool>(EligibleLever, false); } }
        public long grantAmount { get { return CasinoApp.instance.levers.Get<long>(GrantLever, 0); } }
        public string reason { get { return CasinoApp.instance.levers.Get<string>(ReasonLever, null); } }

        public string vendorIdentifier
        {
            get
            {
                var vid = CasinoApp.instance.levers.Get<string>(VendorIdentifierLever, null);
                // An empty or missing value is only logged; it is still returned, so ShowOfferWall
                // passes it to the client as is.
                if (string.IsNullOrEmpty(vid))
                {
                    Log.instance.Error("TrialPay.get_venderIdentifier encountered invalid value for lever={0}", VendorIdentifierLever);
                }
                return vid;
            }
        }

        public string vendorCurrency
        {
            get
            {
                var currency = CasinoApp.instance.levers.Get<string>(VendorCurrencyLever, null);
                if (string.IsNullOrEmpty(currency))
                {
                    Log.instance.Error("TrialPay.get_vendorCurrency encountered invalid value for lever={0}", VendorCurrencyLever);
                }
                return currency;
            }
        }

        protected override void Init()
        {
            // The isInitialized guard keeps the destination from being registered a second time if
            // Init runs again.
            if (!isInitialized)
            {
                AddTrialpayDestinations();
                FinishInitialization(true, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unregistering before base disposal stops the router from calling back into this
            // disposed instance.
            RemoveTrialpayDestinations();
            base.Dispose(disposing);
        }

        public void ShowOfferWallFromBuyPage()
        {
            ShowOfferWall("buy_page");
        }

        public void LogOfferWallView(string family)
        {
            ZTrackPhpWrapper.instance.AppendCounter("dialog", null, "offer_wall_page", "offer_wall", "view", family);
        }

        public void LogBuyPageView()
        {
            if (eligible)
            {
                ZTrackPhpWrapper.instance.AppendCounter("purchases", null, "chips", "offer_wall", "view");
            }
            else
            {
                // level stays null unless the lever reason is exactly "level". In that case the
                // user's level is sent as the counter's second field alongside the reason.
                string level = null;
                if (reason == "level")
                {
                    var pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
                    level = pokerUserData.level.ToString();
                }

                ZTrackPhpWrapper.instance.AppendCounter("purchases", level, "chips", "offer_wall", "no_marketing", null, reason);
            }
        }

        public void ShowLobbyGrant()
        {
            var grant = grantAmount;
            // The popup appears only for a positive grant, so a zero or negative grant shows
            // nothing. The eligible counters below run independently of the grant.
            if (grant > 0)
            {
                // TrialPayDialogLoaded runs once the popup has loaded and wires its dialog to this
                // feature.
                PopupFactory.instance.CreatePopup("TrialPayGrantReward", TrialPayDialogLoaded, false);
            }
            if (eligible)
            {
                ZTrackPhpWrapper.instance.AppendCounter("dialog", null, null, "offer_wall", "eligible_view", null, reason);
                ZTrackPhpWrapper.instance.AppendCounter("purchases", null, "chips", "offer_wall", "eligible_view", null, reason);
            }
        }

        public void TrialPayDialogLoaded(GameObject popup)
        {
            // The dialog is searched for anywhere under the popup object, not only on its root.
            var dialog = popup.GetComponentInChildren<TrialPayDialog>();
            dialog.SetTrialPayFeature(this);
        }

        private void ShowOfferWall(string source)
        {
            // The view counter is recorded before any of the checks below, so it counts attempts
            // even when the wall never opens.
            ZTrackPhpWrapper.instance.AppendCounter("purchases", null, "offer_wall_page", source, "offer_wall", null, "view", null);

            // Each failed prerequisite logs an error and returns early, leaving the client
            // untouched.
            if (DeviceInfo.currentDevice == null)
            {
                Log.instance.Error("Trialpay could not be show due to an error in getting device info", ChannelName, Channel, "DeviceInfo");
                return;
            }

            if (CasinoApp.instance == null || CasinoApp.instance.user == null)
            {
                Log.instance.Error("Trialpay could not be show due to an error in getting user", ChannelName, Channel, "User");
                return;
            }

            var userData = CasinoApp.instance.user.userData;
            if (userData == null)
            {
                Log.instance.Error("Trialpay could not be show due to an error in getting user data", ChannelName, Channel, "UserData");
                return;
            }

            ITrialpayIntegration client = TrialpayIntegration.getInstance();

            // A null client ends the call without opening the wall or logging anything further.
            if (client != null)
            {
                var zid = CasinoApp.instance.user.zid;
                Log.instance.Channel(Channel, string.Format("Trial Pay information\nSid: {0}\nCurrency: {1}\nVendorId: {2}", zid, vendorCurrency, vendorIdentifier));

                // The session id and the vendor identifier are set on the client first, and then
                // the wall is opened for the vendor currency.
                client.setSid(zid);
                client.registerVic(vendorCurrency, vendorIdentifier);
                Log.instance.Channel(Channel, string.Format("Starting Offerwall from Source: {0}", source));
                client.openOfferwallForTouchpoint(vendorCurrency);
            }
        }

        private void AddTrialpayDestinations()
        {
            var router = PokerRouter.instance;
            router.AddDestination(OfferWallDestination, OnTrialPayDestination);
        }

        private void RemoveTrialpayDestinations()
        {
            var router = PokerRouter.instance;
            router.RemoveDestination(OfferWallDestination);
        }

        private void OnTrialPayDestination(string destination, object data)
        {
            // The routed data becomes the tracking source label, in the same way that
            // ShowOfferWallFromBuyPage passes "buy_page".
            ShowOfferWall(data.ToString());
        }
    }
}
