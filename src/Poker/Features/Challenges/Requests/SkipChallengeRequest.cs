/*
 * Ajax request "Challenges_SkipChallenge" that sends the given challenge id under the
 * "challengeId" parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Challenges.Requests
{
public class SkipChallengeRequest : AjaxRequest
{
        private const string ChallengeIdKey = "challengeId";

        public SkipChallengeRequest(string challengeId) : base("Challenges_SkipChallenge")
        {
            AddParameter(ChallengeIdKey, challengeId);
        }
    }
}
