/*
 * Request named "Zade_MglPressed", sent with no parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Zade
{
    public class OnMglPressedRequest : AjaxRequest
    {
        public OnMglPressedRequest() : base("Zade_MglPressed")
        {
        }
    }
}
