using System;
using UnityEngine;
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
    /// levers load the lobby's cards with their amounts as money, and popups show on every screen,
    /// one at a time.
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

        [Fact]
        public void GuestReachesTheLobbyAndPlayNowSeatsThemAtTheTable()
        {
            TapGuestLogin();
            WaitForText("$50/$100");
            Assert.Null(Find("GuestLoginButton"));

            Tap("HoldemCard/Play");
            WaitForScreen("HoldemScreen");
            Assert.NotNull(Find("HoldemScreen"));
            Assert.Null(Find("SmartLobby"));
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
            Assert.True(EngineHost.RunUntil(() => Array.Exists(StandIn.GameState.instance.rooms[player.roomId].seats, s => s.zid == player.zid), 10f),
                "the player was not seated");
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
