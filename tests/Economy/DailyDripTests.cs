using Wellezo.Poker.Features.DailyDrip;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J53: the daily drip claimed over EP DAILYDRIP_CLAIM through the feature the registry gives.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class DailyDripTests : EconomyTestBase
    {
        /// <summary>
        /// The first claim of the day pays the drip and turns on the XP multiplier of a player
        /// who bought nothing today; a second claim pays nothing and leaves XP unscaled.
        /// </summary>
        [Fact]
        public void DripIsPaidOncePerDayAndMultipliesXpWhileAwarded()
        {
            LogInGuest();
            long chipsBefore = player.chips;
            DailyDripFeature feature = RequestFeature<DailyDripFeature>();
            Assert.NotNull(feature);
            int updates = 0;
            feature.DailyDripUpdated += f => updates++;

            feature.ClaimDailyDrip(false);
            RunFramesUntil(() => updates == 1);
            Assert.True(feature.awarded);
            Assert.Equal(chipsBefore + StandIn.Web.EpService.DailyDripChips, player.chips);
            Assert.Equal(player.chips, feature.totalChips);
            Assert.Equal(2, feature.GetXpMultiplier());
            Assert.Equal(2, feature.GetExperiencePopupDivider());

            feature.ClaimDailyDrip(false);
            RunFramesUntil(() => updates == 2);
            Assert.False(feature.awarded);
            Assert.False(feature.eligible);
            Assert.Equal(chipsBefore + StandIn.Web.EpService.DailyDripChips, player.chips);
            Assert.Equal(1, feature.GetExperiencePopupDivider());
        }
    }
}
