/*
 * Builds the Loyalty_GetLoyaltyData AJAX request, sending one boolean in its request data that
 * chooses between the complete loyalty data and only the user's updated part.
 */
using Wellezo.Casino.Localization;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;


namespace Wellezo.Casino.Loyalty.Requests
{
    public class FetchLoyaltyData : AjaxRequest
    {
        private const string FetchAllData = "shouldFetchAllData";

        public FetchLoyaltyData(bool shouldFetchAllData) : base("Loyalty_GetLoyaltyData")
        {
            AddParameter(FetchAllData, shouldFetchAllData);
        }
    }
}
