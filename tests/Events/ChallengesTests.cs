using Wellezo.Casino;
using Wellezo.Poker.Features.Challenges;
using Wellezo.Poker.Features.Challenges.DataModels;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J62: the challenges come from the server with the player's progress, and collecting a
    /// finished challenge's tickets (with those waiting) adds them to the player's tickets and
    /// leaves the challenge claimed; one not finished earns nothing.
    /// </summary>
    public class ChallengesTests : EventsTestBase
    {
        [Fact]
        public void ClaimingAFinishedChallengeAddsItsAndThePendingTickets()
        {
            LogInToLobby();
            StandIn.Web.EventsPlayer events = StandIn.Web.AjaxService.EventsOf(player);
            events.challengeProgress["winHands"] = 3;
            events.challengeProgress["playHands"] = 4;
            events.pendingChallengeTickets = 1;
            player.tickets = 0;
            EnableFeatures(ChallengesFeature.FeatureId);

            ChallengesFeature challenges = RequestFeature<ChallengesFeature>();

            Assert.NotNull(challenges);
            Assert.Equal(3, challenges.GetActiveChallenges().Count);
            ChallengeModel won = Assert.Single(challenges.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.Completed));
            Assert.Equal("winHands", won.id);
            Assert.Equal(40, challenges.GetActiveChallenges()[1].progressPercent);
            Assert.Equal(1, challenges.GetPendingTickets());

            bool claimed = false;
            challenges.claimTicketsChallengeIdDataFetched += data => claimed = true;
            challenges.ClaimTickets(true, new[] { "winHands", "playHands" });
            RunFramesUntil(() => claimed);

            Assert.Equal(SupportedChallengeStates.SupportedStatus.Claimed, won.status);
            Assert.Equal(0, challenges.GetPendingTickets());
            Assert.Equal(2 + 1, player.tickets);

            challenges.RefreshChallengesData(false);
            bool refreshed = false;
            challenges.challengesDataFetched += ok => refreshed = ok;
            RunFramesUntil(() => refreshed);
            Assert.Empty(challenges.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.Completed));
            Assert.Equal(SupportedChallengeStates.SupportedStatus.InProgress, challenges.GetActiveChallenges()[1].status);
        }
    }
}
