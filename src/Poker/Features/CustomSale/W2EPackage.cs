/*
 * Offers chips in return for watching a rewarded video ad. A package is built from a product
 * dictionary or from direct values, and exposes a display dictionary cached on first use. On a
 * grant request it loads the ad manager feature, listens for its video-finished event and shows an
 * ad. The event handler unsubscribes itself and reports a chip grant of the package amount, or a
 * failed grant if the video did not load.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Zade;

namespace Wellezo.Poker.Features.CustomSale
{
    public class W2EPackage : CustomSalePackage
    {
        private const string PackageIdKey = "pid";
        private const string BadgeKey = "burst";
        private const string BannerKey = "banner";
        private const string ButtonTextKey = "buttonText";
        private const string AmountKey = "amount";

        private const string W2ESaleType = "BustOut";

        private string packageId;
        private long amount;
        private string bannerText;
        private string badgeText;
        private string buttonText;
        private CheckableDictionary dataCache;

        public W2EPackage(string saleType, string id, long amount, string buttonText, string banner, string badge) : base(saleType)
        {
            this.packageId = id;
            this.amount = amount;
            this.buttonText = buttonText;
            this.bannerText = banner;
            this.badgeText = badge;
            this.dataCache = null;
        }

        /// <summary>
        /// Returns null on null data; each missing key falls back to an empty string or to an
        /// amount of 0.
        /// </summary>
        public static W2EPackage FromProductDictionary(string saleType, CheckableDictionary data)
        {
            if (data == null)
            {
                Log.instance.Error("W2EPackage.FromProductDictionary: data is null!");
                return null;
            }

            string id = data.GetString(W2EPackage.PackageIdKey, string.Empty);
            long amount = data.GetLong(W2EPackage.AmountKey, 0);
            string buttonText = data.GetString(W2EPackage.ButtonTextKey, string.Empty);
            string banner = data.GetString(W2EPackage.BannerKey, string.Empty);
            string badge = data.GetString(W2EPackage.BadgeKey, string.Empty);

            return new W2EPackage(saleType, id, amount, buttonText, banner, badge);
        }

        public override PackageType GetPackageType()
        {
            return PackageType.W2EPackage;
        }

        public override string GetPackageId()
        {
            return this.packageId;
        }

        public override CheckableDictionary GetPackageData()
        {
            if (this.dataCache != null)
            {
                return this.dataCache;
            }

            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add(W2EPackage.SaleItemKey, this);
            // The amount is shown in dollar form. The button text fills the sale-price slot only
            // when it is non-empty, so a package with no button text has no SalePriceKey entry.
            dictionary.Add(W2EPackage.QuantityKey, StringFormatUtility.FormatLongForDollarCurrency(this.amount, true));
            dictionary.Add(W2EPackage.BadgeToggleKey, !string.IsNullOrEmpty(this.badgeText));
            dictionary.Add(W2EPackage.DiscountTextKey, this.badgeText);
            if (!string.IsNullOrEmpty(this.bannerText))
            {
                dictionary.Add(W2EPackage.BannerTextKey, this.bannerText);
            }
            if (!string.IsNullOrEmpty(this.buttonText))
            {
                dictionary.Add(W2EPackage.SalePriceKey, this.buttonText);
            }

            this.dataCache = new CheckableDictionary(dictionary);

            return this.dataCache;
        }

        protected override void RequestGrantAsync()
        {
            // The ad manager arrives through callbacks, so the grant result is reported later from
            // one of the handlers below.
            CasinoApp.instance.features.Request<ZadeAdManager>(this.OnZadeAdManagerFeatureLoaded, this.OnZadeAdManagerFeatureFailed);
        }

        private void OnZadeAdManagerFeatureLoaded(ZadeAdManager zadeAdManager)
        {
            // Removing before adding keeps a single subscription even if this package requests a
            // grant several times.
            zadeAdManager.OnVideoFinished -= this.OnVideoFinished;

            zadeAdManager.OnVideoFinished += this.OnVideoFinished;

            // With no rewarded ad loaded, a new one is precached before ShowRewardedAd is called.
            if (zadeAdManager.rewardedAd == null)
            {
                zadeAdManager.PrecacheNewRewardedAd();
            }

            zadeAdManager.ShowRewardedAd();
            return;
        }

        private void OnZadeAdManagerFeatureFailed()
        {
            this.NotifyGrantResult(false, GrantType.Unknown, 0, null);
        }

        private void OnVideoFinished(bool didFailToLoad)
        {
            ZadeAdManager zadeAdManager = CasinoApp.instance.features.GetCached<ZadeAdManager>();
            // Unsubscribing first makes this package react to only one video-finished event per
            // grant request.
            zadeAdManager.OnVideoFinished -= this.OnVideoFinished;

            if (didFailToLoad)
            {
                this.NotifyGrantResult(false, GrantType.Unknown, 0, null);
                return;
            }

            // Success always grants chips, using the amount given at construction.
            this.NotifyGrantResult(true, GrantType.Chips, amount, null);
        }
    }
}
