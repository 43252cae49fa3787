/*
 * Request named "Leagues_V2_GetUserLeaderboards"; it adds no parameters of its own.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LeaguesV2 
{
    public class GetUserLeaderboardsRequest : AjaxRequest
    {
        public GetUserLeaderboardsRequest() : base("Leagues_V2_GetUserLeaderboards")
        {
        }
    }
}
