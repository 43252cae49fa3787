using System;
using UnityEngine;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Screens;
using Xunit;

namespace Tests.Infra
{
    /// <summary>
    /// J87 from the start the player makes: the screen manager takes a guest from the login screen
    /// to the lobby, whose view holds the popup queue, displayer and context, and popups made by
    /// the popup factory there are shown one at a time.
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
        public void LobbyShowsTheFactorysPopupsOneAtATime()
        {
            LogInAsGuest();
            Assert.True(EngineHost.RunUntil(() => ScreenManager.instance.GetCurrentScreen() == LobbyScreen.Name && !ScreenManager.instance.isScreenLoading, 20f),
                "the lobby screen was not loaded");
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
