using Wellezo.Casino.Scripts.UI.Popups;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J16 by taps: a player whose age is not confirmed gets the age gate when the lobby loads; an
    /// age below the minimum asks whether it is right, and an age at the minimum is accepted: the
    /// gate closes and the server keeps the age as confirmed.
    /// </summary>
    public class AgeGateTests : UsersStartTestBase
    {
        [Fact]
        public void TheLobbyAsksForTheAgeAndAnAgeAtTheMinimumIsAccepted()
        {
            StandIn.GameState.instance.newPlayersAgeUnconfirmed = true;
            TapGuestLoginToWelcome();
            WaitForTextPastWelcome("How old are you?");
            GoogleAgeVerifyPopup popup = WaitForPopup<GoogleAgeVerifyPopup>();
            Assert.True(UnityEngine.EngineHost.RunUntil(() => popup.fsm.ActiveStateName == "ChooseAge", 10f), "the age could not be chosen");

            Type("AgeInput", "<13");
            Tap("ConfirmButton");
            WaitForText("Please confirm that you're <13 years old.");

            Type("AgeInput", "18");
            Tap("ConfirmButton");

            StandIn.Player player = CurrentPlayer();
            Assert.True(UnityEngine.EngineHost.RunUntil(() => player.ageConfirmed && Find("GoogleAgeVerifyPopup(Clone)") == null, 10f),
                "the age was not accepted");
        }
    }
}
