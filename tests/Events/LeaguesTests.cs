using Wellezo.Casino;
using Wellezo.Poker.Features.Leagues;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J59: the leagues feature loads the player's league status from the server: an opted-out
    /// player opts in, the feature loads again, and a player below the leagues' level is told so.
    /// </summary>
    public class LeaguesTests : EventsTestBase
    {
        [Fact]
        public void OptingInReloadsTheStatusFromTheServer()
        {
            LogInToLobby();
            StandIn.Web.AjaxService.EventsOf(player).leaguesV1OptedOut = true;
            EnableFeatures(LeaguesFeature.Name);

            LeaguesFeature leagues = RequestFeature<LeaguesFeature>();

            Assert.NotNull(leagues);
            Assert.Equal(LeaguesFeature.UserStatus.UserOptedOut, leagues.currentUserStatus);

            bool? answered = null;
            LeaguesFeature.UserStatus changedTo = leagues.currentUserStatus;
            leagues.UserStatusChanged += status => changedTo = status;
            leagues.OptInOut(true, response => answered = response.success);
            RunFramesUntil(() => answered != null && changedTo != LeaguesFeature.UserStatus.UserOptedOut);

            Assert.True(answered);
            Assert.False(StandIn.Web.AjaxService.EventsOf(player).leaguesV1OptedOut);
            Assert.Equal(LeaguesFeature.UserStatus.UserLevelTooLow, leagues.currentUserStatus);
        }
    }
}
