using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J05 by taps: the login screen's Facebook entry opens its popup, whose button signs in
    /// through Facebook; a closed Facebook dialog leaves the player on the login screen, a
    /// signed-in one reaches the lobby as the account of that Facebook token.
    /// </summary>
    public class FacebookLoginTests : UsersStartTestBase
    {
        [Fact]
        public void TheFacebookEntryLogsInThroughThePopupAndReachesTheLobby()
        {
            Tap("FacebookLoginButton");
            Tap("FacebookLoginPopup(Clone)/LoginButton");
            WaitForScreen(LoginScreen.Name);
            Assert.Null(StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidFacebook));

            FB.SetTestUser("20001", "token-20001");
            Tap("FacebookLoginButton");
            Tap("FacebookLoginPopup(Clone)/LoginButton");

            WaitForScreen(LobbyScreen.Name);
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.accessToken == "token-20001");
            Assert.NotNull(player);
            Assert.IsType<FacebookUser>(CasinoApp.instance.user);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
        }
    }
}
