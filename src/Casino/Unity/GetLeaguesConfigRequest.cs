using Wellezo.Casino.Network;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// Asks for the leagues set-up the leagues feature starts from: the tiers, the season and
    /// the player's standing in it.
    /// </summary>
    public class GetLeaguesConfigRequest : AjaxRequest
    {
        public const string Action = "Leagues_GetConfig";

        public GetLeaguesConfigRequest() : base(Action)
        {
        }
    }
}
