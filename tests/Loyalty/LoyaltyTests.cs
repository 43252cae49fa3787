using Wellezo.Poker.Unity.Loyalty.VipHub;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// J58 from the start, by taps: the lobby's loyalty button and the VIP hub it opens, and the
    /// "+N points" the lobby shows for points earned since the player last saw them.
    /// </summary>
    public class LoyaltyTests : LoyaltyTestBase
    {
        /// <summary>
        /// A new guest's hub: the tier and the points to the next one, what each tier gives and
        /// the FAQ; a way of earning points' tooltip button shows its tooltip, with the header and
        /// text the server gave; its close button dismisses it.
        /// </summary>
        [Fact]
        public void LoyaltyButtonOpensTheHubWithTierStatusBenefitsAndFaq()
        {
            TapGuestLogin();
            WaitFor("LoyaltyLobby/LoyaltySymbol");
            Tap("LoyaltyLobby");

            WaitForText("How do I reach the next tier?");
            Assert.Contains("Tier 1: BRONZE", Labels());
            Assert.Contains("1,000 points", Labels());
            Assert.Contains("Chip purchase bonus", Labels());
            Assert.Contains("+15%", Labels());
            Assert.Equal("lobby_button", Find("LoyaltyHub(Clone)").GetComponent<LoyaltyHubPopup>().source);

            Tap("LoyaltyHub(Clone)/StatusTab/AccumulationCells/Cell0/TooltipButton");
            WaitFor("Cell0/LoyaltyButtonTooltip");
            Assert.Equal("Buy chips or gold", Find("Cell0/LoyaltyButtonTooltip/Header").GetComponent<UILabel>().text);
            Assert.Equal("1 point per cent spent", Find("Cell0/LoyaltyButtonTooltip/Content").GetComponent<UILabel>().text);

            // A tap elsewhere deselects the tooltip, which closes it.
            Tap("LoyaltyHub(Clone)/StatusTab/AccumulationCells/Cell1/TooltipButton");
            WaitFor("Cell1/LoyaltyButtonTooltip");
            Assert.Null(Find("Cell0/LoyaltyButtonTooltip"));

            Tap("LoyaltyHub(Clone)/CloseButton");
            Eventually(() => Find("LoyaltyHub(Clone)") == null, "the hub stayed open");
        }

        /// <summary>
        /// A guest coming back, who had the welcome grant before, with 1,500 points never shown
        /// sees them float up in the lobby (read from the floater's label, which keeps its text
        /// once the floater has faded back into the pool: frames run fast, so it may be gone
        /// before a wait looks), the server records them seen, and the server announces the tier
        /// they reached: the first announcement opens with the program's introduction, and its
        /// button opens the hub on that tier. (A welcome grant would wait its turn behind the
        /// tier-up popup when that came first, as it does on a loaded machine.)
        /// </summary>
        [Fact]
        public void ReturningGuestSeesTheirNewPointsAndTierUp()
        {
            StandIn.Player guest = ReturningGuest(p =>
            {
                p.loyaltyPoints = 1500;
                p.lobbyFtueGranted = true;
            });

            TapGuestLoginToWelcome();
            Eventually(() => PointsFloaterTexts().Contains("+1500 points"), "no \"+1500 points\" floater was shown");
            Eventually(() => StandIn.Web.AjaxService.EventsOf(guest).loyaltyPointsSeen == 1500, "the points shown were not marked seen");

            WaitForText("VIP rewards");
            Tap("LoyaltyTierUpPopup(Clone)/Ftue/Button");
            WaitForText("Welcome to Silver");
            Tap("LoyaltyTierUpPopup(Clone)/Main/Button");
            WaitForText("Tier 2: SILVER");
            Assert.Contains("5,000 points", Labels());
            Assert.Equal(1, guest.loyaltyTierShown);
        }
    }
}
