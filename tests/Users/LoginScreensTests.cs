using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Auth.Unity;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J04, J06-J09 from the buttons of the login screens (Resources/Scenes views, loaded as the
    /// player loads a screen the game asks for) against the game server stand-in: the web login,
    /// then the router's SmartFox session up to the lobby room; a secure-guest account created,
    /// logged in and its password changed; a logout from the lobby.
    /// </summary>
    public class LoginScreensTests : Tests.GameServer.GameServerTestBase
    {
        private static readonly HashSet<string> Scenes = new HashSet<string>
        {
            LoginScreen.Name, SecureGuestCreateScreen.ScreenName, SecureGuestLoginScreen.Name,
            SecureGuestPasswordResetScreen.Name, SecureGuestPasswordRetrievalScreen.Name, PokerRouter.LobbyScreenName
        };

        private readonly Action<string> previousSceneLoader;

        public LoginScreensTests()
        {
            Singleton<PokerRouter>.Release();
            previousSceneLoader = EngineHost.SceneLoader;
            EngineHost.SceneLoader = LoadScene;
        }

        public override void Dispose()
        {
            // Features that store per-user values when disposed need a user to store them under.
            if (CasinoApp.instance.user == null)
            {
                CasinoApp.instance.SetupUserInstance<GuestUser>();
            }
            CasinoApp.instance.features.ClearAllCached();
            Singleton<PokerRouter>.Release();
            EngineHost.SceneLoader = previousSceneLoader;
            base.Dispose();
        }

        private static void LoadScene(string sceneName)
        {
            if (!Scenes.Contains(sceneName))
            {
                return;
            }
            GameObject view = Resources.Load<GameObject>("Scenes/" + sceneName);
            UnityEngine.Object.Instantiate(view).name = view.name;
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
        /// Asks for the screen as the router does and waits until its view is there.
        /// </summary>
        private static GameObject OpenScreen(string name)
        {
            ScreenManager.instance.RequestScreenAsync(name);
            return WaitForScreen(name);
        }

        private static GameObject WaitForScreen(string name)
        {
            GameObject view = null;
            RunFramesUntil(() => ScreenManager.instance.GetCurrentScreen() == name && !ScreenManager.instance.isScreenLoading
                && (view = GameObject.Find(name)) != null);
            return view;
        }

        private static GameObject Child(GameObject view, string path)
        {
            return view.transform.Find(path).gameObject;
        }

        private static StandIn.Player PlayerWithEmail(string email)
        {
            return StandIn.GameState.instance.FindPlayerBy(p => p.email == email);
        }

        [Fact]
        public void GuestButtonLogsTheDeviceInAndReachesTheLobby()
        {
            GameObject login = OpenScreen(LoginScreen.Name);
            GameObject button = Child(login, "GuestLoginButton");

            Assert.True(UICamera.Click(button));

            Assert.IsType<GuestUser>(CasinoApp.instance.user);
            Assert.False(button.GetComponent<ToggleObjects>().IsActivated());
            RunFramesUntil(InLobby);
            string ipid = DeviceInfo.currentDevice.uniqueDeviceId;
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest && p.ipid == ipid);
            Assert.NotNull(player);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
            Assert.Equal(PokerRouter.LobbyScreenName, ScreenManager.instance.GetLastRequestedScreen());
            Assert.True(CasinoApp.instance.user.CanRestore());
        }

        [Fact]
        public void GuestButtonWithAccountPersistenceAsksForThePermissionAndKeepsTheDeviceId()
        {
            CasinoApp.instance.levers.Set("UseGuestAccountPersistence", true);
            GameObject login = OpenScreen(LoginScreen.Name);

            Assert.True(UICamera.Click(Child(login, "GuestLoginButton")));

            // The device's permission service has nothing to ask: the permission counts as granted
            // and the device id is kept before the login goes on.
            Assert.Equal(DeviceInfo.currentDevice.uniqueDeviceId, PlayerPrefs.GetString(AndroidDevice.UniqueDeviceIdKey, null));
            RunFramesUntil(InLobby);
        }

        [Fact]
        public void AGuestLoginThatFailsGivesTheButtonBackAndStaysOnTheLoginScreen()
        {
            GameObject login = OpenScreen(LoginScreen.Name);
            GameObject button = Child(login, "GuestLoginButton");
            ServerConfig.activeServer = new ServerConfig.Server("closed", "http://127.0.0.1:9", "http://127.0.0.1:9/ajax", "http://127.0.0.1:9/img", "http://127.0.0.1:9/api");

            Assert.True(UICamera.Click(button));

            RunFramesUntil(() => button.GetComponent<ToggleObjects>().IsActivated());
            Assert.False(CasinoApp.instance.user.IsLoggedIn());
            Assert.Null(session);
            Assert.Equal(LoginScreen.Name, ScreenManager.instance.GetLastRequestedScreen());
        }

        [Fact]
        public void ANewSecureGuestAccountIsCreatedFromTheCreateScreenAndLoggedIn()
        {
            GameObject login = OpenScreen(LoginScreen.Name);
            Assert.True(UICamera.Click(Child(login, "SecureGuestButton")));
            GameObject create = WaitForScreen(SecureGuestCreateScreen.ScreenName);
            Child(create, "Form/EmailInput").GetComponent<UIInput>().value = "ann@example.org";
            Child(create, "Form/PasswordInput").GetComponent<UIInput>().value = "secret1";
            Child(create, "Form/ConfirmInput").GetComponent<UIInput>().value = "secret1";

            Assert.True(UICamera.Click(Child(create, "Form/CreateButton")));

            RunFramesUntil(InLobby);
            StandIn.Player player = PlayerWithEmail("ann@example.org");
            Assert.NotNull(player);
            Assert.Equal("secret1", player.password);
            SecureGuestUser user = Assert.IsType<SecureGuestUser>(CasinoApp.instance.user);
            Assert.Equal(player.zid, user.zid);
            Assert.True(SecureGuestUser.HasCachedCredentials());
        }

        [Fact]
        public void ARefusedSignupClearsTheFormAndGivesTheButtonBack()
        {
            StandIn.Player existing = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidSecureGuest, "bob");
            existing.email = "bob@example.org";
            existing.password = "secret1";
            GameObject create = OpenScreen(SecureGuestCreateScreen.ScreenName);
            UIInput email = Child(create, "Form/EmailInput").GetComponent<UIInput>();
            email.value = "bob@example.org";
            Child(create, "Form/PasswordInput").GetComponent<UIInput>().value = "other12";
            Child(create, "Form/ConfirmInput").GetComponent<UIInput>().value = "other12";
            ToggleObjects toggle = Child(create, "Form").GetComponent<ToggleObjects>();

            Assert.True(UICamera.Click(Child(create, "Form/CreateButton")));
            Assert.False(toggle.IsActivated());

            RunFramesUntil(() => toggle.IsActivated());
            Assert.Equal(string.Empty, email.value);
            Assert.Null(CasinoApp.instance.user);
            Assert.Equal("secret1", existing.password);
        }

        [Fact]
        public void TheSecureGuestButtonLogsInWithCachedCredentialsOrOpensTheLoginScreen()
        {
            StandIn.Player player = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidSecureGuest, "cy");
            player.email = "cy@example.org";
            player.password = "secret1";
            SecureGuestUser.StoreCachedCredentials("cy@example.org", "wrong99");
            GameObject login = OpenScreen(LoginScreen.Name);

            // Cached credentials log in at once; the server refuses these, so they are dropped
            // and the next press opens the login screen with the email filled in.
            Assert.True(UICamera.Click(Child(login, "SecureGuestButton")));
            Assert.IsType<SecureGuestUser>(CasinoApp.instance.user);
            RunFramesUntil(() => !SecureGuestUser.HasCachedCredentials());
            Assert.False(CasinoApp.instance.user.IsLoggedIn());
            login = WaitForScreen(LoginScreen.Name);

            Assert.True(UICamera.Click(Child(login, "SecureGuestButton")));
            GameObject screen = WaitForScreen(SecureGuestLoginScreen.Name);
            UIInput email = Child(screen, "Form/EmailInput").GetComponent<UIInput>();
            Assert.Equal("cy@example.org", email.value);
            Child(screen, "Form/PasswordInput").GetComponent<UIInput>().value = "secret1";

            Assert.True(UICamera.Click(Child(screen, "Form/LoginButton")));

            RunFramesUntil(InLobby);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
        }

        [Fact]
        public void ANewPasswordFromTheResetScreenIsSavedAndLoggedInWith()
        {
            StandIn.Player player = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidSecureGuest, "dee");
            player.email = "dee@example.org";
            player.password = "secret1";
            SecureGuestLogin.SetupAndLogInSecuredGuest("dee@example.org", "secret1");
            RunFramesUntil(InLobby);
            WaitForScreen(PokerRouter.LobbyScreenName);
            PokerSession first = session;

            GameObject reset = OpenScreen(SecureGuestPasswordResetScreen.Name);
            Child(reset, "Form/PasswordInput").GetComponent<UIInput>().value = "newpass2";
            Child(reset, "Form/ConfirmInput").GetComponent<UIInput>().value = "newpass2";
            Assert.True(UICamera.Click(Child(reset, "Form/ResetButton")));

            RunFramesUntil(() => session != first && InLobby());
            Assert.Equal("newpass2", player.password);
            SecureGuestUser user = Assert.IsType<SecureGuestUser>(CasinoApp.instance.user);
            Assert.Equal("newpass2", user.password);
            Assert.Equal(player.zid, user.zid);
        }

    }
}
