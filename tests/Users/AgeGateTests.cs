using Wellezo.Casino.Scripts.UI.Popups;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J16 by taps: a player whose age is not confirmed gets the age gate when the lobby loads; an
    /// age below the minimum asks whether it is right; an age at the minimum is then accepted (the
    /// gate closes and the server keeps the age as confirmed), while "Yes" to the age below it
    /// locks the gate: no age can be entered or confirmed any more.
    /// </summary>
    public class AgeGateTests : UsersStartTestBase
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheLobbyAsksForTheAgeAndAnAgeAtTheMinimumIsAcceptedUnlessAnAgeBelowItWasConfirmed(bool confirmBelow)
        {
            StandIn.GameState.instance.newPlayersAgeUnconfirmed = true;
            TapGuestLoginToWelcome();
            WaitForTextPastWelcome("How old are you?");
            GoogleAgeVerifyPopup popup = WaitForPopup<GoogleAgeVerifyPopup>();
            Assert.True(UnityEngine.EngineHost.RunUntil(() => popup.fsm.ActiveStateName == "ChooseAge", 10f), "the age could not be chosen");

            Type("AgeInput", "<13");
            Tap("ConfirmButton");
            WaitForText("Please confirm that you're <13 years old.");
            StandIn.Player player = CurrentPlayer();
            if (confirmBelow)
            {
                Tap("AreYouSure/YesButton");
                Assert.True(UnityEngine.EngineHost.RunUntil(() => popup.fsm.ActiveStateName == "Locked", 10f), "the gate did not lock");
                Assert.Null(Find("GoogleAgeVerifyPopup(Clone)/Content/ConfirmButton"));
                Assert.Null(Find("GoogleAgeVerifyPopup(Clone)/Content/AgeInput"));
                Assert.NotNull(Find("GoogleAgeVerifyPopup(Clone)"));
                Assert.False(player.ageConfirmed);
                return;
            }

            Type("AgeInput", "18");
            Tap("ConfirmButton");

            Assert.True(UnityEngine.EngineHost.RunUntil(() => player.ageConfirmed && Find("GoogleAgeVerifyPopup(Clone)") == null, 10f),
                "the age was not accepted");
        }

        /// <summary>
        /// Until the server has said whether the player is locked, the gate takes no age: it
        /// waits with neither the age field nor Confirm shown (here the answer never comes).
        /// </summary>
        [Fact]
        public void TheGateTakesNoAgeWhileItWaitsForTheServer()
        {
            StandIn.GameState.instance.newPlayersAgeUnconfirmed = true;
            web.Files["/ajax/GoogleGetUserConfirmedUnderAge.php"] = "{}";
            TapGuestLoginToWelcome();
            WaitForTextPastWelcome("How old are you?");
            GoogleAgeVerifyPopup popup = WaitForPopup<GoogleAgeVerifyPopup>();
            Assert.True(UnityEngine.EngineHost.RunUntil(() => web.BodiesTo("/ajax/GoogleGetUserConfirmedUnderAge.php").Count > 0, 10f), "the gate did not ask the server");
            Assert.Equal("Waiting", popup.fsm.ActiveStateName);
            Assert.Null(Find("GoogleAgeVerifyPopup(Clone)/Content/AgeInput"));
            Assert.Null(Find("GoogleAgeVerifyPopup(Clone)/Content/ConfirmButton"));
        }
    }
}
