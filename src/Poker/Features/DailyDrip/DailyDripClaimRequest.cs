/*
 * Server request named DAILYDRIP_CLAIM that carries one flag telling whether the claim follows a
 * purchase.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.DailyDrip
{
    public class DailyDripClaimRequest : EPRequest
    {
        public DailyDripClaimRequest(bool purchased)
            : base("DAILYDRIP_CLAIM")
        {
            this.AddParameter("purchased", purchased);
        }
    }
}
