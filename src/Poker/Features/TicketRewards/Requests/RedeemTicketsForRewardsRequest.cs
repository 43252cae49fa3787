/*
 * Ajax request for the TicketRewards_RedeemTicketsForRewards call, carrying the chosen tier as its
 * one parameter.
 */
using Wellezo.Casino;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.TicketRewards.Requests
{
    public class RedeemTicketsForRewardsRequest : AjaxRequest
    {
        private const string RewardTier = "rewardTier";

        /// <summary>
        /// The tier string is sent unchanged under the rewardTier key.
        /// </summary>
        public RedeemTicketsForRewardsRequest(string rewardTier) 
            : base("TicketRewards_RedeemTicketsForRewards")
        {
            // Pass reward tier
            AddParameter(RewardTier, rewardTier);
        }
    }
}
