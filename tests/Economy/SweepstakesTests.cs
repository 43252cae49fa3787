using Wellezo.Poker.Sweepstakes;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J55: the daily sweepstakes as the popup gets it, through the feature registry.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class SweepstakesTests : EconomyTestBase
    {
        /// <summary>
        /// The running draw arrives active, with its prize and the countdown to its end.
        /// </summary>
        [Fact]
        public void RunningDrawShowsItsPrizeAndCountdown()
        {
            LogInGuest();
            SweepstakesFeature sweepstakes = RequestFeature<SweepstakesFeature>();
            Assert.NotNull(sweepstakes);
            Assert.True(sweepstakes.isActive);
            Assert.Equal(StandIn.Web.AjaxService.SweepstakesPrize, sweepstakes.prizeAmount);
            Assert.InRange(sweepstakes.countDownTime, 1, 24 * 3600);
        }
    }
}
