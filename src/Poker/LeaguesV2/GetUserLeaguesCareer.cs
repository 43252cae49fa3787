/*
 * Builds the career request for one player; sn, uid and includePastPerformance are always sent.
 */
using Wellezo.Casino.Auth;

namespace Wellezo.Poker.LeaguesV2
{
    public class GetUserLeaguesCareer : Casino.Network.AjaxRequest
    {
        public GetUserLeaguesCareer(string sn, string uid, bool includePastPerformance = false, int numIntervals = -1) : base("Leagues_V2_GetUserCareer")
        {
            AddParameter("sn", sn);
            AddParameter("uid", uid);
            AddParameter("includePastPerformance", includePastPerformance);
            
            // numIntervals is sent only when past performance is requested and the value is
            // positive, so the default -1, or 0, leaves it out.
            if (includePastPerformance && numIntervals > 0)
            {
                AddParameter("numIntervals", numIntervals);
            }
        }
    }
}
