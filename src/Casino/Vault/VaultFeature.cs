/*
 * Keeps the client's view of a vault subscription in sync with the server. GetRequest supplies the
 * feature's initial data request; a response that passes ValidateResponse goes to HandleSuccess,
 * which fills the public properties through UpdateStatus and then calls
 * FinishInitialization(true), while HandleFailure falls back to CanBuy and calls
 * FinishInitialization(false). RefreshStatus sends the same request later with claim or reset
 * flags, reusing the same validation and UpdateStatus but without touching initialization.
 * UpdateStatus depends on ValidateResponse having accepted the status string first.
 */
using System.Collections.Generic;

using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Casino.Vault
{
    [PokerFeature(Name)]
    public class VaultFeature : AjaxFeature
    {
        /// <summary>
        /// Client-side form of the server's status strings; StatusToEnumMap holds the exact
        /// mapping.
        /// </summary>
        public enum State
        {
            CanBuy,
            CanClaim,
            Refilling,
            Expired
        }

        public delegate void StatusUpdateHandler();

        public const string Name = "feature.UnifiedClient.Vault";

        private const string SubscribedKey = "subscribed";
        private const string StatusKey = "status";
        private const string DetailsKey = "details";
        private const string ClaimAmountKey = "claimAmount";
        private const string TimeTillResetKey = "timeLeftToClaim";
        private const string DaysLeftKey = "daysLeft";

        /// <summary>
        /// Raw status values from the server; each one needs an entry in StatusToEnumMap.
        /// </summary>
        private const string CanBuyStatusKey = "notPurchased";
        private const string CanClaimStatusKey = "full";
        private const string RefillingStatusKey = "refilling";
        private const string ExpiredStatusKey = "expired";

        private const string DaysDetailsKey = "days";
        private const string ChipsDetailsKey = "dailyChips";
        private const string PidDetailsKey = "pid";

        private static AjaxResponseHandler responseHandler;

        /// <summary>
        /// ValidateResponse rejects any status missing from these keys, so UpdateStatus can index
        /// this map directly.
        /// </summary>
        private static readonly Dictionary<string, State> StatusToEnumMap = new Dictionary<string, State>
        {
            {CanBuyStatusKey, State.CanBuy},
            {CanClaimStatusKey, State.CanClaim},
            {RefillingStatusKey, State.Refilling},
            {ExpiredStatusKey, State.Expired}
        };

        /// <summary>
        /// Raised at the end of every UpdateStatus, both on initial load and after each successful
        /// RefreshStatus.
        /// </summary>
        public event StatusUpdateHandler OnStatusUpdated;

        public State currentState { get; private set; }
        public bool subscribed { get; private set; }
        public VaultPurchaseDetails purchaseDetails { get; private set; }
        public long claimedChips { get; private set; }
        public long timeTillReset { get; private set; }
        public int daysLeft { get; private set; }

        protected override AjaxRequest GetRequest()
        {
            return new VaultGetDataRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
                if (!Wellezo.Casino.Network.AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
                    return false;

                string statusString = response.responseData.GetString(StatusKey, string.Empty);
                // Only the four known strings pass, for example "refilling" is accepted while an
                // empty or unknown status returns false.
                if (string.IsNullOrEmpty(statusString) || !StatusToEnumMap.ContainsKey(statusString))
                {
                    Log.instance.Error("VaultFeature:: Bad status=\"{0}\"", statusString);
                    return false;
                }

                CheckableDictionary details = response.responseData.GetDictionaryCheckable<CheckableDictionary>(DetailsKey, null);
                // Requires a non-empty pid and positive days and dailyChips; a failure here is
                // only logged and validation still returns true, so purchaseDetails can hold zero
                // or empty values.
                if (details == null ||
                    string.IsNullOrEmpty(details.GetString(PidDetailsKey, string.Empty)) ||
                    details.GetInt(DaysDetailsKey, 0) <= 0 ||
                    details.GetLong(ChipsDetailsKey, 0) <= 0)
                {
                    Log.instance.Error("VaultFeature:: Missing purchase details. Details=\"{0}\"", details == null ? "null" : details.ToString());
                }
                

            return true;
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            UpdateStatus(response.responseData);
            FinishInitialization(true);
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            // Only the state is reset; the other properties keep whatever values they already had.
            currentState = State.CanBuy;
            FinishInitialization(false);
        }

        /// <summary>
        /// A successful response updates the properties and raises OnStatusUpdated; a failed one is
        /// only logged and leaves the current values in place.
        /// </summary>
        public void RefreshStatus(bool claim, bool reset)
        {
            VaultGetDataRequest request = new VaultGetDataRequest(claim, reset);
            request.Send(ValidateResponse, r => UpdateStatus(r.responseData), r => { Log.instance.Error("Unable to refresh vault status"); });
        }

        private void UpdateStatus(CheckableDictionary responseData)
        {
            string newStatusKey = responseData.GetString(StatusKey, string.Empty);
            // The indexer throws for an unknown key, so this relies on ValidateResponse having
            // accepted the status.
            currentState = StatusToEnumMap[newStatusKey];

            // Missing fields fall back to false or 0 rather than failing.
            subscribed = responseData.GetBool(SubscribedKey, false);
            daysLeft = responseData.GetInt(DaysLeftKey, 0);
            timeTillReset = responseData.GetLong(TimeTillResetKey, 0);
            claimedChips = responseData.GetLong(ClaimAmountKey, 0);

            CheckableDictionary details = responseData.GetDictionaryCheckable<CheckableDictionary>(DetailsKey);
            // A new object is built on each update, so the localized price is looked up again
            // every time.
            purchaseDetails = new VaultPurchaseDetails(details.GetInt(DaysDetailsKey, 0), details.GetLong(ChipsDetailsKey, 0), details.GetString(PidDetailsKey, string.Empty));

            // Checked for null because the event has no handlers until something subscribes.
            if (OnStatusUpdated != null)
                OnStatusUpdated();
        }
    }
}
