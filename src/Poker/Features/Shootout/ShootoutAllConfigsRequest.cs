/*
 * Request for the server call that returns all shootout configurations; it sets no parameters
 * here.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Shootout
{
    public class ShootoutAllConfigsRequest : AjaxRequest
    {
        public ShootoutAllConfigsRequest() : base("Tournaments_ShootoutConfigs")
        {
        }
    }
}
