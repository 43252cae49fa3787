using UnityEngine;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// J61 from the start, by taps: the leagues button of a profile opens the player's league
    /// career.
    /// </summary>
    public class LeaguesCareerTests : LoyaltyTestBase
    {
        /// <summary>
        /// The guest's own profile, from the lobby's picture: its leagues button asks the server
        /// for the weeks the guest finished in each tier and the career shows them, the best tier
        /// highlighted and the tiers never reached dimmed; its close button closes the profile too.
        /// </summary>
        [Fact]
        public void ProfilesLeaguesButtonOpensTheCareerWithTheWeeksInEachTier()
        {
            ReturningGuest(p =>
            {
                StandIn.Web.AjaxService.EventsOf(p).leagueTierWeeks[0] = 3;
                StandIn.Web.AjaxService.EventsOf(p).leagueTierWeeks[2] = 2;
            });
            TapGuestLogin();
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LobbyProfilePic>() != null, 20f), "the lobby shows no profile picture");
            Tap(PathOf(Object.FindObjectOfType<LobbyProfilePic>().gameObject));

            Tap("ProfilePopup(Clone)/UserProfileLeaguesButton");
            WaitFor("LeaguesCareerPopup(Clone)/Grid/Tier2/Highlight");
            Assert.Equal("3", Find("LeaguesCareerPopup(Clone)/Grid/Tier0/Count").GetComponent<UILabel>().text);
            Assert.Equal("2", Find("LeaguesCareerPopup(Clone)/Grid/Tier2/Count").GetComponent<UILabel>().text);
            Assert.True(Find("LeaguesCareerPopup(Clone)/Grid/Tier1/Badge").GetComponent<UIWidget>().alpha < 1f);
            Assert.Null(Find("LeaguesCareerPopup(Clone)/Grid/Tier0/Highlight"));

            Tap("LeaguesCareerPopup(Clone)/CloseButton");
            Eventually(() => Find("LeaguesCareerPopup(Clone)") == null && Find("ProfilePopup(Clone)") == null, "the career or the profile stayed open");
        }
    }
}
