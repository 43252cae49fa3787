using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Poker.Features.LeaguesV2;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J60: the League Center's feature loads the tiers, the player's tier and this week's
    /// bucket of that tier ranked by score; opting out is sent to the server, and the next
    /// refresh has no leaderboards and the player's opted-out status.
    /// </summary>
    public class LeaguesV2Tests : EventsTestBase
    {
        [Fact]
        public void BucketRanksThePlayersTierAndOptingOutDropsTheLeaderboards()
        {
            LogInToLobby();
            StandIn.Player rival, other;
            lock (StandIn.GameState.instance.sync)
            {
                rival = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Rival");
                other = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Other");
            }
            StandIn.Web.AjaxService.EventsOf(player).leagueTier = 1;
            StandIn.Web.AjaxService.EventsOf(player).leagueScore = 500;
            StandIn.Web.AjaxService.EventsOf(rival).leagueTier = 1;
            StandIn.Web.AjaxService.EventsOf(rival).leagueScore = 800;
            StandIn.Web.AjaxService.EventsOf(other).leagueTier = 2;
            EnableFeatures(LeaguesV2Feature.Name);

            LeaguesV2Feature leagues = RequestFeature<LeaguesV2Feature>();

            Assert.NotNull(leagues);
            LeaguesV2FeatureModel model = leagues.model;
            Assert.Equal(StandIn.Web.AjaxService.LeagueTierCount, model.tiers.Count);
            Assert.Equal("Silver", model.currentTier.localizedName);
            Assert.True(model.optStatus);
            Assert.Equal(new[] { "Rival", "Player " + player.uid }, model.leagueLeaderboard.ConvertAll(p => p.name).ToArray());
            Assert.True(model.leagueLeaderboardUser.isUser);
            Assert.Equal(2, model.leagueLeaderboardUser.ranking);
            Assert.Single(model.friendsLeaderboard);

            bool answered = false;
            leagues.OptInOut(false, response => answered = true);
            RunFramesUntil(() => answered);
            Assert.False(StandIn.Web.AjaxService.EventsOf(player).leagueOptedIn);

            bool updated = false;
            leagues.FeatureUpdated += f => updated = true;
            leagues.RefreshFeature();
            RunFramesUntil(() => updated);
            Assert.False(leagues.model.optStatus);
            Assert.False(leagues.model.areLeaderboardsValid);
            Assert.Empty(leagues.model.leagueLeaderboard);
        }
    }
}
