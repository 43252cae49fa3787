/*
 * Parameterless ajax request named "Referrals_GetConfig".
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Referrals
{
public class GetReferralsConfigRequest : AjaxRequest
{
        public GetReferralsConfigRequest() : base("Referrals_GetConfig") { }
    }
}
