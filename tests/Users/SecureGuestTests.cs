/*
 * Walks the secure-guest sign-up, login and password-recovery screens by typing and tapping, then
 * reads the server's player record to check the email, password and flags the screens produced.
 * Helpers open the login form through the create screen and fill its two fields; each test starts
 * from an account made beforehand with CreateSecureGuest.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J06-J08 by taps on the secure-guest screens: a sign-up refused for an e-mail in use and
    /// then made; a wrong password answered with a message on the login form, then the right one;
    /// a forgotten password mailed as a temporary one, whose login asks for a new password.
    /// </summary>
    public class SecureGuestTests : UsersStartTestBase
    {
        /// <summary>
        /// The login form is reached here through the create screen's LoginLink.
        /// </summary>
        private static void OpenLoginForm()
        {
            Tap("SecureGuestButton");
            WaitForScreen(SecureGuestCreateScreen.ScreenName);
            Tap("LoginLink");
            WaitForScreen(SecureGuestLoginScreen.Name);
        }

        private static void LogIn(string email, string password)
        {
            Type("EmailInput", email);
            Type("PasswordInput", password);
            // The path picks the button inside Form, unlike the bare LoginButton tapped on the
            // retrieval screen.
            Tap("Form/LoginButton");
        }

        [Fact]
        public void ASignUpWithAnEmailInUseIsRefusedAndANewOneCreatesTheAccount()
        {
            // The account made here is the one the first sign-up collides with.
            CreateSecureGuest("bob@example.org", "secret1");
            Tap("SecureGuestButton");
            WaitForScreen(SecureGuestCreateScreen.ScreenName);
            Type("EmailInput", "bob@example.org");
            Type("PasswordInput", "secret1");
            Type("ConfirmInput", "secret1");
            Tap("CreateButton");
            WaitForText("An account already exists for this e-mail.");
            // Closing the refusal popup leaves the create form open, so the same fields take the
            // second address.
            Tap("OneButtonPopup(Clone)/Button");

            Type("EmailInput", "ann@example.org");
            Type("PasswordInput", "secret1");
            Type("ConfirmInput", "secret1");
            Tap("CreateButton");

            WaitForScreen(LobbyScreen.Name);
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.email == "ann@example.org");
            // The server holds the password exactly as typed.
            Assert.Equal("secret1", player.password);
            Assert.IsType<SecureGuestUser>(CasinoApp.instance.user);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
        }

        [Fact]
        public void AWrongPasswordShowsAMessageOnTheFormAndTheRightOneLogsIn()
        {
            StandIn.Player player = CreateSecureGuest("cy@example.org", "secret1");
            OpenLoginForm();

            LogIn("cy@example.org", "wrong99");
            WaitForText("We couldn't log you in.");
            // A refused login leaves the player on the login screen behind the popup.
            Assert.Equal(SecureGuestLoginScreen.Name, ScreenManager.instance.GetCurrentScreen());
            Tap("OneButtonPopup(Clone)/Button");

            LogIn("cy@example.org", "secret1");
            WaitForScreen(LobbyScreen.Name);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
        }

        [Fact]
        public void AForgottenPasswordIsMailedAndItsLoginAsksForANewOne()
        {
            StandIn.Player player = CreateSecureGuest("eve@example.org", "secret1");
            OpenLoginForm();
            Tap("ForgotPasswordButton");
            // Submitting the empty input brings up the prompt for an address before the real one
            // is typed.
            Tap("OneButtonTextInputPopup(Clone)/Button");
            WaitForText("Please enter your e-mail address.");
            Tap("OneButtonPopup(Clone)/Button");
            Type("OneButtonTextInputPopup(Clone)/Input", "eve@example.org");
            Tap("OneButtonTextInputPopup(Clone)/Button");

            WaitForScreen(SecureGuestPasswordRetrievalScreen.Name);
            WaitForText("We sent you an e-mail with a temporary password.");
            // The server-side record now holds the temporary password, which the test reads
            // directly instead of from the mail.
            string temporary = player.password;
            Assert.NotEqual("secret1", temporary);
            Tap("LoginButton");
            WaitForScreen(SecureGuestLoginScreen.Name);
            LogIn("eve@example.org", temporary);

            // Logging in with the temporary password leads to the reset screen, not the lobby.
            WaitForScreen(SecureGuestPasswordResetScreen.Name);
            Type("PasswordInput", "newpass2");
            Type("ConfirmInput", "newpass2");
            Tap("ResetButton");
            WaitForScreen(LobbyScreen.Name);
            Assert.Equal("newpass2", player.password);
            // After the reset, passwordRestored is false on the server record.
            Assert.False(player.passwordRestored);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
        }
    }
}
