/*
 * Request for the League Center main data, sent as "Leagues_V2_GetInfo" with no parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LeaguesV2 
{
    public class GetLeagueCenterMainRequest : AjaxRequest
    {
        public GetLeagueCenterMainRequest() : base("Leagues_V2_GetInfo")
        {
        }
    }
}
