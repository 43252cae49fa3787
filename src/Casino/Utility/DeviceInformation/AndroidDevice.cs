using UnityEngine;

namespace Wellezo.Casino.Utility.DeviceInformation
{
    /// <summary>
    /// An Android phone or tablet; an Amazon-made one is a Kindle tablet sold through Amazon's
    /// store. Once the player allows it (GET_ACCOUNTS), the device id is kept in local storage, so
    /// the guest account stays the same.
    /// </summary>
    public class AndroidDevice : DeviceBase
    {
        public const string UniqueDeviceIdKey = "AndroidDevice.uniqueDeviceId";
        private const string AmazonManufacturer = "Amazon";

        public override string uniqueDeviceId
        {
            get
            {
                string stored = PlayerPrefs.GetString(UniqueDeviceIdKey, string.Empty);
                return string.IsNullOrEmpty(stored) ? base.uniqueDeviceId : stored;
            }
        }

        public void SetUniqueDeviceID()
        {
            PlayerPrefs.SetString(UniqueDeviceIdKey, base.uniqueDeviceId);
            PlayerPrefs.Save();
        }

        public override PlatformId platformId
        {
            get
            {
                string model = deviceModel;
                if (model != null && model.StartsWith(AmazonManufacturer, System.StringComparison.OrdinalIgnoreCase))
                {
                    return PlatformId.KindleTablet;
                }
                return PlatformId.Android;
            }
        }

        public override CarrierId carrierId
        {
            get { return platformId == PlatformId.KindleTablet ? CarrierId.Amazon : CarrierId.Google; }
        }

        public override string getRateAppUrl()
        {
            string id = bundleId;
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }
            return platformId == PlatformId.KindleTablet ? "amzn://apps/android?p=" + id : "market://details?id=" + id;
        }
    }
}
