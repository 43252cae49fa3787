/*
 * Defines the ajax request sent with the action name Uber_GetStatus.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Uber
{
    public class UberGetStatusRequest : AjaxRequest
    {
        public UberGetStatusRequest() : base("Uber_GetStatus")
        {
        }
    }
}
