using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J17 by taps: a warned player who is behind on the terms gets the chip-fraud warning when
    /// the lobby loads and, once it is acknowledged, the terms update at the next start; each
    /// accepted ends its check on the server.
    /// </summary>
    public class ModerationPopupTests : UsersStartTestBase
    {
        [Fact]
        public void TheWarningAndThenTheTermsUpdateShowUntilAccepted()
        {
            StandIn.GameState.instance.newPlayersWarned = true;
            StandIn.GameState.instance.termsVersion = 2;
            TapGuestLoginToWelcome();
            StandIn.Player player = CurrentPlayer();
            WaitForTextPastWelcome("We noticed chips being passed between accounts");
            Tap("ChipFraudWarningPopup(Clone)/ConfirmButton");
            Assert.True(UnityEngine.EngineHost.RunUntil(() => !player.chipFraudWarning, 10f), "the warning was not acknowledged");

            Restart();
            WaitForScreen(LobbyScreen.Name);
            WaitForTextPastWelcome("Please read and accept our updated Terms of Service");
            Tap("TOSUpdatePopup(Clone)/ConfirmButton");
            Assert.True(UnityEngine.EngineHost.RunUntil(() => player.termsVersionAccepted == 2 && Find("TOSUpdatePopup(Clone)") == null, 10f),
                "the terms were not accepted");
        }
    }
}
