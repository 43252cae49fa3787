/*
 * Lists the challenge statuses. Invalid is 0, so it is both the default field value and the
 * fallback ChallengeModel uses.
 */
namespace Wellezo.Poker.Features.Challenges.DataModels
{
    public class SupportedChallengeStates
    {
        public enum SupportedStatus
        {
            Invalid = 0,
            InProgress,
            Completed,
            Claimed,
            Expired,
            Pending,
            ClaimError,
            ClaimingAnimation,
        }
    }

}
