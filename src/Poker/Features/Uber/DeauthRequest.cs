/*
 * Defines the ajax request sent with the action name Uber_Deauth.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Uber
{
    public class DeauthRequest : AjaxRequest
    {
        public DeauthRequest() : base("Uber_Deauth")
        {
        }
    }
}
