using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Settings
{
    /// <summary>
    /// J75: the server's "enjoying the game?" popup leads on "yes" to the rate-the-app popup, which
    /// opens the store's page; the lobby's feedback button opens the rating popup; four hearts and
    /// submit record the rating on the server, thank the player and hide the button; the settings
    /// menu's rate link opens the store's page.
    /// </summary>
    public class FeedbackTests : SettingsTestBase
    {
        [Fact]
        public void ARatingIsRecordedAndTheStoreOpens()
        {
            // A guest who had the welcome grant: it would come in whichever turn timing gives it
            // among the pushed popups (behind the one pushed when that came first).
            ReturningGuest(p => p.lobbyFtueGranted = true);
            StandIn.GameState.instance.messagingPopups.Add("EnjoyPokerPopup");
            try
            {
                TapGuestLoginToWelcome();
                Tap("EnjoyPokerPopup(Clone)/YesButton");
                Tap("RateAppReviewPopup(Clone)/RateButton");
                Assert.Contains(openedUrls, u => u.StartsWith("market://details?id="));
                Assert.True(EngineHost.RunUntil(() => Find("RateAppReviewPopup(Clone)") == null, 10f), "the rate-the-app popup stayed");
            }
            finally
            {
                StandIn.GameState.instance.messagingPopups.Remove("EnjoyPokerPopup");
            }

            Tap("FeedbackButton");
            Tap("Heart4");
            WaitForText("I like it");
            Tap("SubmitButton");

            WaitForText("Thanks for your feedback!");
            WaitForServer(() => StandIn.Web.AjaxService.FeedbackRatingsOf(Account()).Contains(4), "the rating was not recorded");
            Assert.Null(Find("FeedbackButton"));

            Tap("DoneButton");
            Tap("SettingsButton");
            Tap("CustomerSupportButton");
            Tap("RateAppButton");
            Assert.Equal(2, openedUrls.FindAll(u => u.StartsWith("market://details?id=")).Count);
        }
    }
}
