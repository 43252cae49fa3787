using System;
using UnityEngine;
using Wellezo.Casino.Unity.Transition;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Infra
{
    /// <summary>
    /// J87 from the start the player makes, by taps: the screen manager takes a guest from the
    /// login screen to the lobby (the login screen's objects gone) and on to the table, the user's
    /// levers load the lobby's cards with their amounts as money, Android's back in the lobby asks
    /// whether to quit (also once the table selector has been closed), and popups show on every
    /// screen, one at a time.
    /// </summary>
    public class NavigationTests : ProgramStartTestBase
    {
        private static OneButtonPopup FindPopup(string title)
        {
            foreach (OneButtonPopup popup in UnityEngine.Object.FindObjectsOfType<OneButtonPopup>())
            {
                if (popup.titleLabel.text == title)
                {
                    return popup;
                }
            }
            return null;
        }

        /// <summary>Android's back button, which Unity reports as Escape, pressed for a frame; then asks to quit, and the user stays.</summary>
        private static void BackAndStay()
        {
            EngineHost.KeysDown.Add(KeyCode.Escape);
            EngineHost.RunFrame(1f / 30f);
            WaitForText("Do you want to quit the game?");
            Assert.Contains("Yes", Labels());
            Tap("TwoButtonPopup(Clone)/RightButton");
            Assert.True(EngineHost.RunUntil(() => Find("TwoButtonPopup(Clone)") == null, 10f), "the quit prompt stayed");
            Assert.False(EngineHost.QuitRequested);
        }

        [Fact]
        public void GuestReachesTheLobbyAndPlayNowSeatsThemAtTheTable()
        {
            TapGuestLogin();
            WaitForText("$50/$100");
            Assert.Null(Find("GuestLoginButton"));
            BackAndStay();
            Tap("HoldemCard/Edit");
            WaitForText("Chips: $20,000");
            Tap("HoldemTableSelectorPopup(Clone)/Close");
            Assert.True(EngineHost.RunUntil(() => Find("HoldemTableSelectorPopup(Clone)") == null, 10f), "the table selector stayed");
            BackAndStay();

            Tap("HoldemCard/Play");
            WaitForScreen("HoldemScreen");
            Assert.NotNull(Find("HoldemScreen"));
            Assert.Null(Find("SmartLobby"));
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
            Assert.True(EngineHost.RunUntil(() => Array.Exists(StandIn.GameState.instance.rooms[player.roomId].seats, s => s.zid == player.zid), 10f),
                "the player was not seated");
        }

        /// <summary>
        /// A transition that the screen change must wait for (one that registers with the screen
        /// manager, as its animation has it do) holds the lobby's load once the lobby has loaded;
        /// when it unregisters, the load completes and the loading overlay goes.
        /// </summary>
        [Fact]
        public void TheLobbyLoadCompletesOnceTheTransitionItWaitsForUnregisters()
        {
            OnTransition transition = new GameObject("WaitedTransition").AddComponent<OnTransition>();
            UnityEngine.Object.DontDestroyOnLoad(transition.gameObject);
            ScreenManager.instance.RegisterTransitionToFinish(transition);
            Tap("GuestLoginButton");
            LobbyScreen lobby = null;
            Assert.True(EngineHost.RunUntil(() => (lobby = UnityEngine.Object.FindObjectOfType<LobbyScreen>()) != null, 20f), "the lobby's scene was not loaded");
            bool loaded = false;
            lobby.ScreenLoaded += () => loaded = true;
            Assert.True(EngineHost.RunUntil(() => loaded, 20f), "the lobby did not load");
            EngineHost.RunUntil(() => false, 2f);
            Assert.True(ScreenManager.instance.isScreenLoading && ScreenManager.instance.IsShowingLoadingScreen(), "the load did not wait for the transition");

            ScreenManager.instance.UnregisterTransitionToFinish(transition);
            Assert.True(EngineHost.RunUntil(() => !ScreenManager.instance.isScreenLoading && !ScreenManager.instance.IsShowingLoadingScreen(), 10f),
                "the load did not complete: loading=" + ScreenManager.instance.isScreenLoading + ", overlay=" + ScreenManager.instance.IsShowingLoadingScreen());
            UnityEngine.Object.Destroy(transition.gameObject);
        }

        /// <summary>
        /// A screen asked for while the lobby loads is refused, as one load runs at a time; the
        /// lobby, once loaded, is the current screen.
        /// </summary>
        [Fact]
        public void AScreenAskedForWhileTheLobbyLoadsLeavesTheLobbyTheCurrentScreen()
        {
            Tap("GuestLoginButton");
            Assert.True(EngineHost.RunUntil(() => ScreenManager.instance.isScreenLoading && ScreenManager.instance.GetCurrentScreen() == LobbyScreen.Name, 20f),
                "the lobby's load did not start");
            ScreenManager.instance.RequestScreenAsync(LoginScreen.Name);
            WaitForScreen(LobbyScreen.Name);
        }

        [Fact]
        public void SecureGuestSignUpWithAnInvalidEmailShowsItsErrorInWords()
        {
            Tap("SecureGuestButton");
            WaitForScreen("SecureGuestCreateScreen");
            Type("EmailInput", "not-an-email");
            Type("PasswordInput", "secret123");
            Type("ConfirmInput", "secret123");
            Tap("CreateButton");
            WaitForText("Please enter a valid e-mail address.");
            Assert.Contains("Sign-up problem", Labels());
        }

        [Fact]
        public void LobbyShowsTheFactorysPopupsOneAtATime()
        {
            TapGuestLogin();
            Assert.Equal(LobbyScreen.Name, PopupManager.instance.currentContext.identifier);

            PopupFactory.instance.CreateOneButtonPopup("First", "one");
            PopupFactory.instance.CreateOneButtonPopup("Second", "two");
            OneButtonPopup first = null;
            OneButtonPopup second = null;
            Assert.True(EngineHost.RunUntil(() => (first = FindPopup("First")) != null && (second = FindPopup("Second")) != null && first.isDisplaying, 10f),
                "the first popup was not shown");
            EngineHost.RunFrame(1f / 30f);
            Assert.False(second.isDisplaying);

            Assert.True(UICamera.Click(first.button));
            Assert.True(EngineHost.RunUntil(() => second.isDisplaying, 10f), "the second popup was not shown once the first was dismissed");
            Assert.True(first == null || first.wasDismissed);
        }
    }
}
