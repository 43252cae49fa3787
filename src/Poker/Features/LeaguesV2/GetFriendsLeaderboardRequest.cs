/*
 * Parameterless ajax request named "Leagues_V2_GetFriendsLB".
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LeaguesV2
{
public class GetFriendsLeaderboardRequest : AjaxRequest
{
        public GetFriendsLeaderboardRequest() : base("Leagues_V2_GetFriendsLB") { }
    }
}
