/*
 * Requests a free chip grant from the server. On success it overwrites the local user's chip total
 * with the server's total and then calls back the caller. Only one request can be in flight:
 * isRequestInProgress blocks overlaps, and the stored callback is invoked once and then cleared.
 * The validator parses the grant and total into fields as a side effect, and the success handler
 * depends on those values.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Poker.Features.ChipGrant
{
    /// <summary>
    /// ChipGrantFeature - provides a way to grant free chips to a user.
    /// </summary>
    [PokerFeature("ChipGrantFeature")]
    public class ChipGrantFeature : InstantFeature
    {
        public const string Name    = "ChipGrantFeature";

        /// <summary>
        /// Receives whether the grant was applied, together with the grant amount.
        /// </summary>
        public delegate void ChipGrantCallback(bool success, long grantAmount);

        private const string GrantAmountKey                 = "grantAmount";
        private const string TotalAmountKey                 = "total";
        /// <summary>
        /// Sentinels returned by the getters when a key is missing; a parsed value equal to -1 is
        /// also treated as invalid.
        /// </summary>
        private const long InvalidGrantAmount               = -1;
        private const long InvalidTotalAmount               = -1;

        private ChipGrantCallback onChipGrantResponse;
        private bool isRequestInProgress                    = false;
        private long grantAmount                            = InvalidGrantAmount;
        private long totalAmount                            = InvalidTotalAmount;

        public ChipGrantFeature()
        {
            this.isRequestInProgress    = false;
            this.onChipGrantResponse    = null;
        }

        /// <summary>
        /// A call made while another is pending gets an immediate (false, 0) callback and does not
        /// replace the pending callback.
        /// </summary>
        public void GrantFreeChips(ChipGrantCallback callback)
        {
            if (isRequestInProgress)
            {
                Singleton<Log>.instance.Warning("ChipGrantFeature.GrantFreeChips: Request to grant chips is already in progress");

                // if already in progress, then invoke failure callback and return.
                if(callback != null)
                    callback(false, 0);
                return;
            }

            isRequestInProgress         = true;
            this.onChipGrantResponse    = callback;
            FreeChipGrantRequest request = new FreeChipGrantRequest();
            request.Send(ChipGrantDataValidator, OnChipGrantSuccess, OnChipGrantFailure);
        }

        /// <summary>
        /// Writes each parsed value to its field as it goes; a missing or -1 grant rejects the
        /// response before total is read.
        /// </summary>
        private bool ChipGrantDataValidator(AjaxResponse response)
        {
            if(!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
                return false;

            this.grantAmount    = response.responseData.GetLong(GrantAmountKey, InvalidGrantAmount);

            if(this.grantAmount == InvalidGrantAmount)
                return false;

            this.totalAmount    = response.responseData.GetLong(TotalAmountKey, InvalidTotalAmount);

            if(this.totalAmount == InvalidTotalAmount)
                return false;

            return true;
        }

        private void OnChipGrantSuccess(AjaxResponse response)
        {
            bool isSucess   = GrantChips(response);
            NotifyChipsGranted(isSucess, grantAmount);
        }

        private void OnChipGrantFailure(AjaxResponse response)
        {
            Singleton<Log>.instance.Warning("ChipGrantFeature.OnChipGrantFailure request to grant chips failed");
            NotifyChipsGranted(false, grantAmount);
        }

        /// <summary>
        /// Overwrites totalChips with the server total instead of adding the grant. A null
        /// response, a null user or user data that is not poker data logs an error and reports
        /// failure.
        /// </summary>
        private bool GrantChips(AjaxResponse response)
        {
            if(response == null || response.responseData == null)
            {
                Singleton<Log>.instance.Error("ChipGrantFeature.GrantChips called with invalid response parameter, cannot grant chips");
                return false;
            }

            User user   = CasinoApp.instance.user;

            if(user == null)
            {
                Singleton<Log>.instance.Error("ChipGrantFeature.GrantChips encountered invalid user instance, aborting chip grant");
                return false;
            }

            PokerUserData userData  = user.userData as PokerUserData;

            if(userData == null)
            {
                Singleton<Log>.instance.Error("ChipGrantFeature.GrantChips encountered invalid user data, aborting chip grant");
                return false;
            }

            userData.totalChips     = this.totalAmount;
            return true;
        }

        /// <summary>
        /// Clears the in-progress flag, then invokes the stored callback once and drops it.
        /// </summary>
        private void NotifyChipsGranted(bool success, long grantAmount)
        {
            this.isRequestInProgress    = false;

            if (this.onChipGrantResponse != null)
            {
                this.onChipGrantResponse(success, grantAmount);
                this.onChipGrantResponse   = null;
            }
        }
    }

    /// <summary>
    /// Request identified by the server action string passed to the base constructor; it adds no
    /// parameters.
    /// </summary>
    public class FreeChipGrantRequest   : AjaxRequest
    {
        public FreeChipGrantRequest() : base("CustomSale_GetBustOutFreeGrant")
        {

        }
    }
}
