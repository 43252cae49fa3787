/*
 * Ajax request "Referrals_ClaimCode" that sends the entered code together with the current
 * device's unique id.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.Features.Referrals
{
public class ClaimReferralsCodeRequest : AjaxRequest
{
        public ClaimReferralsCodeRequest(string code) : base("Referrals_ClaimCode")
        {
            AddParameter("ipid", DeviceInfo.currentDevice.uniqueDeviceId);
            AddParameter("code", code);
        }
    }
}
