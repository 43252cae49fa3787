/*
 * Builds a Leagues_SweepstakesOptInOut request with an in or out action and the season id. The
 * email is sent only when entering.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Leagues
{
    public class SweepstakesOptInOutRequest : AjaxRequest
    {
        private const string ActionKey = "action";
        private const string SeasonIdKey = "season";
        private const string EmailKey = "email";
        private const string OptInAction = "in";
        private const string OptOutAction = "out";

        public SweepstakesOptInOutRequest(bool isEntering, int seasondId, string email = "") :
            base("Leagues_SweepstakesOptInOut")
        {
            if (isEntering)
            {
                AddParameter(ActionKey, OptInAction);
                // The email defaults to an empty string, which is still sent when entering without
                // one.
                AddParameter(EmailKey, email);
            }
            else
            {
                AddParameter(ActionKey, OptOutAction);
            }

            // The season id is added for both actions.
            AddParameter(SeasonIdKey, seasondId);
        }
    }
}
