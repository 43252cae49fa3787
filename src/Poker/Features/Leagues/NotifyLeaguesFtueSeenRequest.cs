/*
 * Builds a Leagues_MarkSeen request whose action parameter carries the fixed code
 * ActionMobileNewSeasonFtue.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Leagues
{
    public class NotifyLeaguesFtueSeenRequest : AjaxRequest
    {
        private const string ActionKey = "action";
        private const ushort ActionMobileNewSeasonFtue = 9;

        public NotifyLeaguesFtueSeenRequest() :
            base("Leagues_MarkSeen")
        {
            AddParameter(ActionKey, ActionMobileNewSeasonFtue);
        }
    }
}
