/*
 * Builds the Loyalty_MarkSeenLobbyPoints AJAX request, sending the given point count under the
 * displayedPoints key of the JSON request data.
 */
using Wellezo.Casino.Localization;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;


namespace Wellezo.Casino.Loyalty.Requests
{
    public class NotifyLoyaltyLobbyPointsSeenRequest : AjaxRequest
    {
        private const string PointsSeen = "displayedPoints";

        public NotifyLoyaltyLobbyPointsSeenRequest(long pointsSeen) : base("Loyalty_MarkSeenLobbyPoints")
        {
            AddParameter(PointsSeen, pointsSeen);
        }
    }
}
