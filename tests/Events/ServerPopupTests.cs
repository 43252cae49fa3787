using System.Web;
using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J71 by taps: the popups the game server pushes after a login show one after the other in
    /// the lobby, and so does the lobby's welcome grant, in the order they came (neither is
    /// dropped while the other loads): the generic popup's Collect grants its chips, Player Love Week's grants the
    /// day's chips and closes, the League Center's instant promotion and week's end (J60) tell
    /// of the tiers the server moved the player up, and the messaging popup's button opens the
    /// Sit &amp; Go selector. The lobby left idle for the idle time asks for the popups of its
    /// LobbyIdle event.
    /// </summary>
    public class ServerPopupTests : TournamentsTestBase
    {
        private bool welcomeClosed;

        [Fact]
        public void PushedPopupsGrantTheirChipsAndLeadToTheirDestination()
        {
            StandIn.GameState.instance.messagingPopups.AddRange(new[] { "GenericPopup", "PlayerLoveWeekPopup", "InstantPromotionPopup", "EOWRolloverPopup", "MessagingPopup" });
            TapGuestLoginToWelcome();

            WaitForPushedPopup("Welcome to the tables!", "no generic popup");
            Tap("GenericPopup(Clone)/Buttons/Button1");
            WaitInRealTime(() => Guest.chips == StandIn.GameState.StartingChips + StandIn.Web.AjaxService.WelcomeChipsGrant, 10f, "the generic popup granted no chips");
            Tap("GenericPopup(Clone)/Close");

            WaitForPushedPopup("Player Love Week", "no Player Love Week popup");
            Assert.Contains("Day 1: welcome gift", Labels());
            Tap("PlayerLoveWeekPopup(Clone)/Buttons/Button1");
            WaitInRealTime(() => Find("PlayerLoveWeekPopup(Clone)") == null, 10f, "Player Love Week stayed");
            Assert.Equal(StandIn.GameState.StartingChips + StandIn.Web.AjaxService.WelcomeChipsGrant + StandIn.Web.AjaxService.PlayerLoveWeekGrant, Guest.chips);

            WaitForPushedPopup("Promoted to Silver!", "no instant promotion popup");
            Assert.Contains("You passed the $10,000 goal this week and move up to Silver at once.", Labels());
            Tap("InstantPromotionPopup(Clone)/ConfirmButton");
            WaitForPushedPopup("Promoted to Gold!", "no week's end popup");
            Assert.Contains("You finished the week in place 1 with 0 points and move up to Gold.", Labels());
            Tap("EOWRolloverPopup(Clone)/ConfirmButton");
            Assert.Equal(2, StandIn.Web.AjaxService.EventsOf(Guest).leagueTier);
            Assert.Equal(20, Guest.tickets);

            WaitForPushedPopup("Sit & Go week", "no messaging popup");
            Tap("MessagingPopup(Clone)/Ok");
            WaitInRealTime(() => Labels().Exists(l => l.StartsWith("Chips: $")), 10f, "the Sit & Go selector did not open");
            Assert.True(welcomeClosed, "the lobby's welcome grant never showed");

            Assert.True(EngineHost.RunUntil(() => web.BodiesTo("/ajax/UnifiedMessaging_GetPopups.php").Exists(b => HttpUtility.UrlDecode(b).Contains("\"realTimeEventName\":\"LobbyIdle\"")), 20f),
                "the idle lobby did not ask for the LobbyIdle popups");
        }

        /// <summary>
        /// A pushed surprise briefcase shows the amount of its payload, and one pushed expired its
        /// expired view; the leagues' introduction's Confirm opens the League Center.
        /// </summary>
        [Fact]
        public void PushedPopupsShowTheirPayloadAndTheLeaguesIntroductionLeadsToTheLeagueCenter()
        {
            StandIn.GameState.instance.messagingPopups.AddRange(new[] { "SurpriseBriefcasePopup", "SurpriseBriefcasePopup:expired", "LeaguesV2FtuePopup" });
            TapGuestLoginToWelcome();

            WaitForPushedPopup("A surprise briefcase!", "no surprise briefcase");
            Assert.Contains("$25,000", Labels());
            Tap("SurpriseBriefcasePopup(Clone)/Ok");
            WaitForPushedPopup("Your briefcase has expired", "no expired briefcase");
            Assert.Contains("Surprise briefcases must be opened within 24 hours. Watch for the next one!", Labels());
            Assert.NotNull(Find("SurpriseBriefcasePopup(Clone)/Content/RewardInvalid"));
            Assert.Null(Find("SurpriseBriefcasePopup(Clone)/Content/RewardValid"));
            Tap("SurpriseBriefcasePopup(Clone)/Ok");

            WaitForPushedPopup("Introducing Leagues", "no leagues introduction");
            Tap("LeaguesV2FtuePopup(Clone)/Content/ConfirmButton");
            WaitInRealTime(() => Find("LeagueCenterPopup(Clone)") != null, 10f, "the League Center did not open");
            Assert.True(welcomeClosed, "the lobby's welcome grant never showed");
        }

        /// <summary>
        /// Waits for the pushed popup showing the text. The lobby's welcome grant takes its turn
        /// among the pushed popups in the order they came, so it is closed whenever it shows.
        /// </summary>
        private void WaitForPushedPopup(string text, string what)
        {
            WaitInRealTime(() =>
            {
                if (!welcomeClosed && Find("LobbyFtuePopup(Clone)/Content/CloseButton") != null)
                {
                    CloseWelcome();
                    welcomeClosed = true;
                }
                return Labels().Contains(text);
            }, 20f, what);
        }
    }
}
