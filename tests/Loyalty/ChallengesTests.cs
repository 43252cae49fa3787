using Xunit;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// J62 from the start, by taps: the lobby's challenges button and the hub it opens.
    /// </summary>
    public class ChallengesTests : LoyaltyTestBase
    {
        /// <summary>
        /// The button counts the guest's new challenges; opening the hub shows the tickets and the
        /// rewards they trade for, and the server records the lobby introduction seen.
        /// </summary>
        [Fact]
        public void ChallengesButtonOpensTheHubAndMarksItsIntroductionSeen()
        {
            TapGuestLogin();
            WaitForText("3 new challenges");

            Tap("ChallengesButton");
            WaitForText("Trade your tickets for a reward.");
            Assert.Contains("Get 5 tickets", Labels());
            Eventually(() => StandIn.Web.AjaxService.EventsOf(Guest()).challengeFtueSeen.Contains("lobbyAppEntry"),
                "the lobby introduction was not recorded seen");

            Tap("ChallengesHubPopup(Clone)/CloseButton");
            Eventually(() => Find("ChallengesHubPopup(Clone)") == null, "the hub stayed open");
        }
    }
}
