using Wellezo.Casino;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.TicketRewards;
using Xunit;

namespace Tests.Events
{
    /// <summary>
    /// J63: the ticket rewards feature loads the player's tickets and the reward tiers, and a
    /// redeem spends a tier's tickets for its reward.
    /// </summary>
    public class TicketRewardsTests : EventsTestBase
    {
        /// <summary>
        /// A silver redeem takes its 15 tickets and adds its chips and gold to the player; a second
        /// one, with too few tickets left, is refused and leaves the balance as it was.
        /// </summary>
        [Fact]
        public void RedeemSpendsTheTiersTicketsUntilTooFewAreLeft()
        {
            LogInToLobby();
            player.tickets = 20;
            EnableFeatures(TicketRewardsFeature.Name);

            TicketRewardsFeature tickets = RequestFeature<TicketRewardsFeature>();

            Assert.NotNull(tickets);
            Assert.Equal(20, tickets.GetTicketBalance());
            Assert.Equal(15, tickets.GetSilverRewardTier().rewardCostInTicket);
            Assert.Equal(5, tickets.GetLowestRewardCost());

            PokerUserData userData = (PokerUserData)CasinoApp.instance.user.userData;
            long chipsBefore = userData.totalChips;
            long goldBefore = userData.gold;
            bool? succeeded = null;
            int chips = 0;
            tickets.redeemedRewards += (success, c, xp, gold) => { succeeded = success; chips = c; };

            tickets.RedeemTicketsForTier(TicketRewardsFeature.SilverRewardDataKey);
            RunFramesUntil(() => succeeded != null);

            Assert.True(succeeded);
            Assert.Equal(5000, chips);
            Assert.Equal(5, tickets.GetTicketBalance());
            Assert.Equal(5, player.tickets);
            Assert.Equal(chipsBefore + 5000, userData.totalChips);
            Assert.Equal(goldBefore + 1, userData.gold);

            succeeded = null;
            tickets.RedeemTicketsForTier(TicketRewardsFeature.SilverRewardDataKey);
            RunFramesUntil(() => succeeded != null);

            Assert.False(succeeded);
            Assert.Equal(5, tickets.GetTicketBalance());
            Assert.Equal(chipsBefore + 5000, userData.totalChips);
        }
    }
}
