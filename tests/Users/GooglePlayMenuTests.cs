using System.Reflection;
using UnityEngine;
using Wellezo.Auth.GooglePlay;
using Wellezo.Casino;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J15: the settings menu's Google Play part shows the sign-in button while signed out and the
    /// achievements button once its sign-in succeeds; without an account to sign in with, the
    /// sign-in fails and the menu stays as it was.
    /// </summary>
    public class GooglePlayMenuTests : UsersTestBase
    {
        private GameObject settingsButton;
        private GameObject signInButton;

        private GooglePlayMenu CreateMenu()
        {
            GameObject root = new GameObject("GooglePlayMenu");
            root.SetActive(false);
            settingsButton = new GameObject("SettingsButton");
            settingsButton.transform.parent = root.transform;
            signInButton = new GameObject("SignInButton");
            signInButton.transform.parent = root.transform;
            GooglePlayMenu menu = root.AddComponent<GooglePlayMenu>();
            SetField(menu, "settingsButton", settingsButton);
            SetField(menu, "signInButton", signInButton);
            root.SetActive(true);
            return menu;
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void SigningInSwapsTheSignInButtonForTheAchievements()
        {
            GooglePlayMenu menu = CreateMenu();
            Assert.True(signInButton.activeSelf);
            Assert.False(settingsButton.activeSelf);
            Singleton<GooglePlayUser>.instance.SetTestPlayer("g-30001");

            menu.LogIn();

            Assert.True(Singleton<GooglePlayUser>.instance.IsLoggedIn);
            Assert.True(settingsButton.activeSelf);
            Assert.False(signInButton.activeSelf);

            // The achievements window closes; the player is still signed in, so the menu stays.
            menu.ShowAchievements();
            EngineHost.RunFrame(1f / 30f);
            Assert.True(settingsButton.activeSelf);
        }

        [Fact]
        public void WithoutAnAccountTheSignInFailsAndTheButtonStays()
        {
            GooglePlayMenu menu = CreateMenu();

            menu.LogIn();

            Assert.False(Singleton<GooglePlayUser>.instance.IsLoggedIn);
            Assert.True(signInButton.activeSelf);
            Assert.False(settingsButton.activeSelf);
        }

        public override void Dispose()
        {
            Singleton<GooglePlayUser>.Release();
            base.Dispose();
        }
    }
}
