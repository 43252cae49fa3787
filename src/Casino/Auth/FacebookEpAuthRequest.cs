/*
 * Builds the OAUTH2 endpoint request for a Facebook user. It sends the access token as a key/value
 * parameter, the guest-to-Facebook flag as an integer and a device id hash. It adds the MAC
 * address on iOS only, and nests auth flow tracking JSON under the post-data key.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Auth {
    public class FacebookEpAuthRequest : EPRequest {
        public FacebookEpAuthRequest(FacebookUser user)
            : base("OAUTH2") {
            AddParameter(user.accessToken.key, user.accessToken.token);
            if (DeviceInfo.currentOperatingSystem.IsIos()) {
                AddParameter("macAddr", DeviceInfo.currentDevice.macAddress);
            }
            AddParameter("guest2fb", user.guestToFacebook.IntValue());
            AddParameter("ipid_hash", DeviceInfo.currentDevice.oldIpId);
            var postData = new System.Collections.Generic.Dictionary<string, object>();
            postData["trackEP_OAUTH2"] = Singleton<Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker>.instance.GetRequestTrackingDictionaryAsJsonString(null);
            AddParameter(PostDataKey, postData);
        }
    }
}
