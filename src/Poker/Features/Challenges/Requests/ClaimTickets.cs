/*
 * Builds the Challenges_ClaimTickets server request and always sends the claimPending flag.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Challenges.Requests
{
    public class ClaimTickets : AjaxRequest
    {
        private const string ClaimPending = "claimPending";
        private const string ClaimIds = "claimIds";

        public ClaimTickets(bool shouldClaimPending, IList<string> challengeIds)
            : base("Challenges_ClaimTickets")
        {
            this.AddParameter(ClaimPending, shouldClaimPending);

            // claimIds is left out entirely when no id list is given, so only the pending flag
            // reaches the server.
            if (challengeIds != null)
            {
                AddParameter(ClaimIds, challengeIds);
            }
        }
    }

}
