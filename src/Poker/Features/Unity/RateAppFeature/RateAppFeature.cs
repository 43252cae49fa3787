/*
 * Registers a router destination that opens the device's app-rating page, and removes the
 * destination when the feature is disposed.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker;

namespace Wellezo.Poker.Features.Unity.RateAppFeature
{
    [CasinoFeature(RateAppFeature.Name)]
    public class RateAppFeature : InstantFeature
    {
        public const string Name = "RateApp";

        private const string OSRateAppDestination = "OSRateApp";

        public RateAppFeature()
        {
            // The destination stays registered from construction until Dispose removes it.
            Singleton<PokerRouter>.instance.AddDestination(RateAppFeature.OSRateAppDestination, DisplayRateAppDialog);
        }

        protected override void Dispose(bool disposing)
        {
            Singleton<PokerRouter>.instance.RemoveDestination(RateAppFeature.OSRateAppDestination);
            base.Dispose(disposing);
        }

        /// <summary>
        /// The destination and data arguments are ignored; when the device has no rating URL, only
        /// a warning is logged.
        /// </summary>
        private void DisplayRateAppDialog(string destination, object data)
        {
            string urlString = DeviceInfo.currentDevice.getRateAppUrl();

            if (!string.IsNullOrEmpty(urlString))
            {
                UnityEngine.Application.OpenURL(urlString);
            }
            else
            {
                Singleton<Log>.instance.Warning("No rate app url has been set");
            }
        }
    }
}
