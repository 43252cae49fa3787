using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Logs a guest in. A guest account is bound to the device, so the device id that every EP
    /// request carries ("ipid") names the account; the older id is sent as ipid_hash so that an
    /// account made under it is found again.
    /// </summary>
    public class GuestEpAuthRequest : EPRequest
    {
        public const string Command = "GUEST_LOGIN";

        public GuestEpAuthRequest()
            : base(Command)
        {
            // macAddr is sent only from iOS devices, as for the Facebook login.
            if (DeviceInfo.currentOperatingSystem.IsIos())
            {
                AddParameter("macAddr", DeviceInfo.currentDevice.macAddress);
            }
            AddParameter("ipid_hash", DeviceInfo.currentDevice.oldIpId);
            var postData = new Dictionary<string, object>();
            postData["trackEP_" + Command] = Singleton<Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker>.instance.GetRequestTrackingDictionaryAsJsonString(null);
            AddParameter(PostDataKey, postData);
        }
    }
}
