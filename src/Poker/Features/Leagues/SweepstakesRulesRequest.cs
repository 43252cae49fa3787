/*
 * Builds a Leagues_GetSweepstakesRules request. The second constructor adds a season_id parameter,
 * while the parameterless one sends none.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Leagues
{
    public class SweepstakesRulesRequest : AjaxRequest
    {
        public SweepstakesRulesRequest() :
            base("Leagues_GetSweepstakesRules")
        {
        }

        public SweepstakesRulesRequest(int seasonId) :
            base("Leagues_GetSweepstakesRules")
        {
            AddParameter("season_id", seasonId);
        }
    }
}
