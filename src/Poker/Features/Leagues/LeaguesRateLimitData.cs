/*
 * Plain holder for league rate-limit timings in seconds: wait bounds, backoff, a hard cap, delays
 * after playing or winning a hand, and unified update and check times.
 */
namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesRateLimitData
    {
        public int minimumWaitTimeInSeconds;
        public int maximumWaitTimeInSeconds;
        public int backoffTimeInSeconds;
        public int hardCapTimeInSeconds;
        public int playAHandDelayInSeconds;
        public int handWonDelayInSeconds;
        public int unifiedUpdateTimeInSeconds;
        public int unifiedCheckTimeInSeconds;
    }
}
