/*
 * Drives the settings account panel by taps and checks both the client's screens and the StandIn
 * server's account records. Dispose clears the Facebook test user and the Google Play user id
 * setting and releases the GooglePlayUser singleton, so each test begins signed out.
 */
using System;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Settings
{
    /// <summary>
    /// The account panel of the settings menu: J09 logging out, J05 upgrading a guest to Facebook
    /// and J14 showing the Facebook permission dialog again, J15 the Google Play sign-in.
    /// </summary>
    public class AccountTests : SettingsTestBase
    {
        private const string FacebookUserId = "900001";
        private const string FacebookToken = "token-900001";

        public override void Dispose()
        {
            FB.SetTestUser(null, null);
            FB.Logout();
            Environment.SetEnvironmentVariable(GooglePlayUser.UserIdSetting, null);
            // Releasing the singleton makes the next test build a GooglePlayUser afresh, reading
            // the setting cleared above.
            Singleton<GooglePlayUser>.Release();
            base.Dispose();
        }

        private static void OpenAccount()
        {
            OpenSettings();
            Tap("AccountButton");
        }

        [Fact]
        public void LogoutReturnsToTheLoginScreenAndForgetsTheUser()
        {
            OpenAccount();
            Tap("GuestLogoutButton");

            WaitForScreen(LoginScreen.Name);
            WaitFor("GuestLoginButton");
            Assert.Null(CasinoApp.instance.user);
            // Waited for on the server side because the server learns of the logout only when the
            // client's request reaches it; roomId -1 counts as having left, as the failure text
            // says.
            WaitForServer(() => Account().roomId == -1, "the player is still on the game server");
        }

        [Fact]
        public void AGuestUpgradesToFacebookAndEditsItsPermissions()
        {
            // Set before the tap so the upgrade's login returns this id and token.
            FB.SetTestUser(FacebookUserId, FacebookToken);
            OpenAccount();
            Tap("FacebookUpgradeButton");

            WaitForServer(() => Account(StandIn.Player.SnidFacebook) != null && Account(StandIn.Player.SnidFacebook).roomId == StandIn.GameState.LobbyRoomId,
                "the Facebook player did not reach the lobby", 20f);
            WaitForScreen(LobbyScreen.Name);
            // The new Facebook player's lobby offers the welcome grant first.
            CloseWelcome();

            Tap("SettingsButton");
            Tap("AccountButton");
            Tap("EditFacebookPermissionsButton");
            // Only a prefix is matched, so anything after the tracked source in the report is
            // accepted.
            WaitForServer(() => Account(StandIn.Player.SnidFacebook).permissionReports.Exists(r => r.StartsWith("edit_facebook_permissions/settings_account_info")),
                "the permission prompt was not tracked");
        }

        [Fact]
        public void GooglePlaySignInNeedsAnAccount()
        {
            OpenAccount();
            Tap("GooglePlaySignInButton");
            // With no user id setting the sign-in tap changes nothing: the sign-in button stays
            // and no achievements button appears.
            Assert.NotNull(Find("GooglePlaySignInButton"));
            Assert.Null(Find("GooglePlayAchievementsButton"));

            // Once an id is set, the next sign-in tap succeeds and the panel swaps the sign-in
            // button for the achievements button.
            Environment.SetEnvironmentVariable(GooglePlayUser.UserIdSetting, "g-30001");
            Tap("GooglePlaySignInButton");
            Tap("GooglePlayAchievementsButton");
            Assert.Null(Find("GooglePlaySignInButton"));
            Assert.NotNull(Find("GooglePlayAchievementsButton"));
        }
    }
}
