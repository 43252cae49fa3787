/*
 * Builds a Leagues_OptInOut request that sends the given string as its action parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Leagues
{
    public class SetOptInOutRequest : AjaxRequest
    {
        public SetOptInOutRequest(string optInOut) : 
            base("Leagues_OptInOut")
        {
            AddParameter("action", optInOut);
        }
    }
}
