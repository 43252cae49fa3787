/*
 * Ajax request that carries only the TicketRewards_GetTickets call name and adds no parameters.
 */
using Wellezo.Casino;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.TicketRewards.Requests
{
    public class GetTicketsAndRewardsData : AjaxRequest
    {
        public GetTicketsAndRewardsData()
            : base("TicketRewards_GetTickets")
        {
        }
    }
}
