using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Xunit;

namespace Tests.Table
{
    /// <summary>
    /// J01: at start the router restores the stored user's session, and sends the player to the
    /// login screen when there is none to restore.
    /// </summary>
    public class RouterTests : TableTestBase
    {
        public RouterTests()
        {
            Singleton<PokerRouter>.Release();
        }

        public override void Dispose()
        {
            Singleton<PokerRouter>.Release();
            base.Dispose();
        }

        /// <summary>
        /// The start path of PokerBootstrap.TryRestoreUserSession: restore the stored user type,
        /// log it back in, otherwise let the router pick the screen.
        /// </summary>
        private static void RestoreOrRoute()
        {
            bool didSetupUserTypeInstance = CasinoApp.instance.SetupEstablishedUserTypeInstance();
            if (!(didSetupUserTypeInstance && Singleton<PokerRouter>.instance.RestoreUserSession(AuthFlowTracker.AuthFlowSource.Cold)))
            {
                Singleton<PokerRouter>.instance.GoToAppropriateScreen();
            }
        }

        [Fact]
        public void NoStoredUserGoesToTheLoginScreen()
        {
            RestoreOrRoute();

            Assert.Null(CasinoApp.instance.user);
            Assert.Equal("LoginScreen", ScreenManager.instance.GetLastRequestedScreen());
        }

        [Fact]
        public void StoredGuestWithoutCredentialsGoesToTheLoginScreen()
        {
            // A guest was set up on an earlier run but never logged in: its type is stored, its
            // device id is not.
            Wellezo.Casino.Config.LocalStorage.instance.SetString("lastLoggedInAs", typeof(GuestUser).AssemblyQualifiedName);

            RestoreOrRoute();

            Assert.IsType<GuestUser>(CasinoApp.instance.user);
            Assert.False(CasinoApp.instance.user.IsLoggedIn());
            Assert.Equal("LoginScreen", ScreenManager.instance.GetLastRequestedScreen());
        }
    }
}
