using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J18's start: below the server's minimum version the login screen shows the update popup,
    /// whose button opens the upgrade address; below only the latest version the client is soft
    /// gated (for the settings' update panel) and can play on.
    /// </summary>
    public class VersionGateTests : UsersStartTestBase
    {
        [Fact]
        public void BelowTheMinimumVersionTheStartShowsTheUpdatePopupWhichOpensTheUpgrade()
        {
            StandIn.GameState.instance.minimumClientVersion = 2f;
            Restart();

            WaitForScreen(LoginScreen.Name);
            WaitForText("This version of the game is no longer supported.");
            Tap("OneButtonPersistentPopup(Clone)/Button");
            Assert.Equal(new[] { StandIn.GameState.instance.baseUrl + "/upgrade" }, openedUrls.ToArray());
        }

        [Fact]
        public void BelowTheLatestVersionTheClientIsSoftGatedAndMayPlay()
        {
            StandIn.GameState.instance.latestClientVersion = 2f;
            Restart();

            WaitForScreen(LoginScreen.Name);
            Assert.True(Gating.isClientSoftgated);
            Assert.False(Gating.isClientHardgated);
            TapGuestLogin();
        }
    }
}
