using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Wellezo.Poker.Auth.Unity;
using Wellezo.Poker.Smartfox;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J05's upgrade half against the game server stand-in: the upgrade button logs a guest out
    /// and in again through Facebook, the account taking over the guest's chips.
    /// </summary>
    public class FacebookFlowTests : Tests.GameServer.GameServerTestBase
    {
        public FacebookFlowTests()
        {
            Singleton<PokerRouter>.Release();
        }

        public override void Dispose()
        {
            FB.SetTestUser(null, null);
            FB.Logout();
            if (CasinoApp.instance.user == null)
            {
                CasinoApp.instance.SetupUserInstance<GuestUser>();
            }
            CasinoApp.instance.features.ClearAllCached();
            Singleton<PokerRouter>.Release();
            base.Dispose();
        }

        private static PokerSession session
        {
            get { return SmartfoxConnectionManager.instance.activeSession as PokerSession; }
        }

        private static bool InLobby()
        {
            return session != null && session.isLoggedIn && session.roomId == session.lobbyId;
        }

        /// <summary>
        /// In the lobby room, with the lobby screen loaded (its load clears the objects made before).
        /// </summary>
        private static void ReachLobby()
        {
            RunFramesUntil(() => InLobby() && ScreenManager.instance.GetCurrentScreen() == PokerRouter.LobbyScreenName
                && !ScreenManager.instance.isScreenLoading);
            EngineHost.RunFrame(1f / 30f);
        }

        [Fact]
        public void TheUpgradeButtonTurnsTheGuestIntoAFacebookAccountWithItsChips()
        {
            GuestLogin();
            StandIn.Player guest = StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid);
            guest.chips = 123456;
            PokerSession guestSession = session;
            FB.SetTestUser("20002", "token-20002");
            GameObject button = new GameObject("FacebookUpgradeButton");
            button.AddComponent<FacebookUpgrade>();

            Assert.True(UICamera.Click(button));

            RunFramesUntil(() => CasinoApp.instance.user is FacebookUser && session != guestSession && InLobby());
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.accessToken == "token-20002");
            Assert.NotNull(player);
            Assert.Equal(123456, player.chips);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
            Assert.False(LocalStorage.instance.GetBool(GuestUser.PlayedAsUnsecureGuestKey, false));
        }

        [Fact]
        public void ClosingTheFacebookDialogLeavesTheUpgradingGuestLoggedOut()
        {
            GuestLogin();
            FB.SetTestUser(null, null);
            GameObject button = new GameObject("FacebookUpgradeButton");
            button.AddComponent<FacebookUpgrade>();

            Assert.True(UICamera.Click(button));
            EngineHost.RunFrame(1f / 30f);
            EngineHost.RunFrame(1f / 30f);

            Assert.IsType<FacebookUser>(CasinoApp.instance.user);
            Assert.False(CasinoApp.instance.user.IsLoggedIn());
            Assert.Null(session);
            Assert.Null(StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidFacebook));
        }

        [Fact]
        public void EditingThePermissionsShowsTheFacebookDialogAgainAndKeepsTheSession()
        {
            FB.SetTestUser("20003", "token-20003");
            Singleton<PokerRouter>.instance.LoginFacebookUser();
            ReachLobby();
            PokerSession first = session;
            User user = CasinoApp.instance.user;
            int logins = 0;
            user.loginCompleted += u => logins++;
            CasinoApp.instance.levers.Set(EditFacebookPermissionsButton.ShowEditFacebookPermissionButtonLeverKey, true);
            GameObject button = new GameObject("EditFacebookPermissionsButton");
            button.AddComponent<EditFacebookPermissionsButton>();
            EngineHost.RunFrame(1f / 30f);
            Assert.True(button.activeSelf);

            Assert.True(UICamera.Click(button));

            RunFramesUntil(() => logins == 1);
            Assert.Contains("edit_facebook_permissions/settings_account_info/click", StandIn.GameState.instance.FindPlayer(user.zid).permissionReports);
            Assert.Same(user, CasinoApp.instance.user);
            Assert.True(user.IsLoggedIn());
            Assert.True(FB.IsLoggedIn);
            Assert.True(user.CanRestore());
            EngineHost.RunFrame(1f / 30f);
            Assert.Same(first, session);
            Assert.True(InLobby());
        }

        [Fact]
        public void TheEditPermissionsButtonIsHiddenFromGuests()
        {
            GuestLogin();
            CasinoApp.instance.levers.Set(EditFacebookPermissionsButton.ShowEditFacebookPermissionButtonLeverKey, true);
            GameObject button = new GameObject("EditFacebookPermissionsButton");
            button.AddComponent<EditFacebookPermissionsButton>();
            EngineHost.RunFrame(1f / 30f);

            Assert.False(button.activeSelf);
        }

        private static void GuestLogin()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            ReachLobby();
        }
    }
}
