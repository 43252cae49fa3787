using System.Linq;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// J60 and J63 from the start, by taps: the League Center's lobby button, its introduction,
    /// its tabs, the banner of an instant promotion, and tickets redeemed on its rewards tab.
    /// </summary>
    public class LeagueCenterTests : LoyaltyTestBase
    {
        private const string Popup = "LeagueCenterPopup(Clone)";
        private readonly string[] messagingPopups = StandIn.GameState.instance.messagingPopups.ToArray();

        /// <summary>The stand-in pushes the popups it pushed before the test.</summary>
        public override void Dispose()
        {
            StandIn.GameState.instance.messagingPopups.Clear();
            StandIn.GameState.instance.messagingPopups.AddRange(messagingPopups);
            base.Dispose();
        }

        /// <summary>
        /// A new guest's button invites them in; the introduction shows over the League Center
        /// once and the server records it seen; the button then shows the guest's rank, tier and
        /// zone, and the main tab explains the week.
        /// </summary>
        [Fact]
        public void LobbyButtonOpensTheLeagueCenterWithItsIntroductionOnce()
        {
            TapGuestLogin();
            WaitForText("New: Leagues!");
            Tap("LeaguesV2LobbyButton(Clone)");
            WaitForText("Welcome to the League Center");

            Tap("LeagueCenterFTUE(Clone)/NextButton");
            Glance();
            Assert.Contains("How it works", Labels());
            Tap("LeagueCenterFTUE(Clone)/NextButton");
            WaitForText("Let's go");
            Assert.Contains("Instant promotion", Labels());
            Tap("LeagueCenterFTUE(Clone)/NextButton");
            Eventually(() => Find("LeagueCenterFTUE(Clone)") == null, "the introduction stayed open");
            Eventually(() => !StandIn.Web.AjaxService.EventsOf(Guest()).leagueCenterFtue, "the introduction was not recorded seen");
            WaitForText("Rank 1");
            Assert.Contains("Bronze", Labels());
            Assert.Contains("In the promotion zone to Silver", Labels());

            Glance();
            Tap(Popup + "/Tabs/MainButton");
            WaitForText("Finish in the promotion zone to move up a tier.");
            Tap(Popup + "/CloseButton");
            Eventually(() => Find(Popup) == null, "the League Center stayed open");
        }

        /// <summary>
        /// Switching the leagues off on the leaderboard tab asks first (once the League Center is
        /// closed); confirmed, the server records it and the button offers to rejoin.
        /// </summary>
        [Fact]
        public void OptingOutIsConfirmedAndTheButtonOffersToRejoin()
        {
            StandIn.Player guest = ReturningGuest(p => StandIn.Web.AjaxService.EventsOf(p).leagueCenterFtue = false);
            TapGuestLogin();
            WaitForText("Rank 1");
            Tap("LeaguesV2LobbyButton(Clone)");
            WaitFor("LeagueCenterTabLeaderboard/OptIn");
            Glance();

            Tap("LeagueCenterTabLeaderboard/OptIn");
            Tap(Popup + "/CloseButton");
            WaitForText("Leave the leagues?");
            Tap("TwoButtonPopup(Clone)/LeftButton");
            Eventually(() => !StandIn.Web.AjaxService.EventsOf(guest).leagueOptedIn, "the opt-out was not recorded");
            WaitForText("Rejoin the leagues");
        }

        /// <summary>
        /// The server moves the guest up a tier at once: the banner tells of the new tier over the
        /// promotion popup and stays; once the popup is closed, its button opens the League Center,
        /// and the lobby button shows the new tier.
        /// </summary>
        [Fact]
        public void InstantPromotionBannerOpensTheLeagueCenter()
        {
            // A guest who had the welcome grant: it would wait behind the pushed popup when that came first.
            ReturningGuest(p => { StandIn.Web.AjaxService.EventsOf(p).leagueCenterFtue = false; p.lobbyFtueGranted = true; });
            StandIn.GameState.instance.messagingPopups.Add("InstantPromotionPopup");
            TapGuestLoginToWelcome();
            WaitForText("You reached Silver!");
            Assert.Contains("An instant promotion: tap to see your new tier in the League Center.", Labels());
            Assert.Equal("Silver", Find("InstantPromotionBanner(Clone)/Badge/TierName").GetComponent<UILabel>().text);

            Tap("InstantPromotionPopup(Clone)/ConfirmButton");
            Eventually(() => Find("InstantPromotionPopup(Clone)") == null, "the promotion popup stayed");
            Tap("InstantPromotionBanner(Clone)/Button");
            WaitFor(Popup);
            Assert.Null(Find("InstantPromotionBanner(Clone)"));
            Eventually(() =>
            {
                var tier = Find("LeaguesV2LobbyButton(Clone)/TierBadge/Name");
                return tier != null && tier.GetComponent<UILabel>().text == "Silver";
            }, "the lobby button shows no Silver tier");
        }

        /// <summary>
        /// A guest with 20 tickets redeems the silver reward (15 tickets) on the rewards tab: the
        /// reward shows, the server takes the tickets and adds the chips and gold, and the panel
        /// then offers the next claim with the 5 tickets left, with the silver one out of reach.
        /// </summary>
        [Fact]
        public void RewardsTabRedeemsTicketsForAReward()
        {
            StandIn.Player guest = ReturningGuest(p => { p.tickets = 20; StandIn.Web.AjaxService.EventsOf(p).leagueCenterFtue = false; });
            TapGuestLogin();
            WaitForText("Rank 1");
            Tap("LeaguesV2LobbyButton(Clone)");
            WaitFor("LeagueCenterTabLeaderboard/OptIn");
            Glance();
            Tap(Popup + "/Tabs/RewardsButton");
            WaitForText("Silver reward");

            Tap("LeagueCenterTabRewards/Redeem/Silver/Button");
            WaitForText("Reward claimed!");
            Assert.Equal(5, guest.tickets);
            Assert.Equal(StandIn.GameState.StartingChips + 5000, guest.chips);
            Assert.Equal(StandIn.GameState.StartingGold + 1, guest.gold);

            Tap("LeagueCenterTabRewards/Claimed/ClaimMoreButton");
            WaitForText("Trade your tickets for a reward.");
            Assert.Equal("5", Find("LeagueCenterTabRewards/Wallet").GetComponent<UILabel>().text);
            Assert.False(Find("LeagueCenterTabRewards/Redeem/Silver/Button").GetComponent<UIButton>().isEnabled);
        }
    }
}
