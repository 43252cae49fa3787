/*
 * Builds the Challenges_GetChallengesData server request with one boolean parameter,
 * shouldFetchStaticData, taken straight from the constructor argument.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino;

using Wellezo.Poker.Features.Challenges.DataModels;


namespace Wellezo.Poker.Features.Challenges.Requests
{
    public class GetChallengesData : AjaxRequest
    {
        private const string ShouldFetchStaticData = "shouldFetchStaticData";

        public GetChallengesData(bool shouldFetchStaticData)
            :base("Challenges_GetChallengesData")
        {
            AddParameter(ShouldFetchStaticData, shouldFetchStaticData);
        }
    }
}
