using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;
using Wellezo.Poker.Auth.Unity;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J08 through the popup views: the login screen's "forgot password" opens the text-input
    /// popup; an empty address brings an error popup whose button opens the text input again; an
    /// address sends the restore request and the retrieval screen follows.
    /// </summary>
    public class PasswordRestorePopupTests : Tests.GameServer.GameServerTestBase
    {
        private readonly Action<string> previousSceneLoader;

        public PasswordRestorePopupTests()
        {
            Singleton<PokerRouter>.Release();
            previousSceneLoader = EngineHost.SceneLoader;
            EngineHost.SceneLoader = LoadScene;
        }

        public override void Dispose()
        {
            Singleton<PokerRouter>.Release();
            EngineHost.SceneLoader = previousSceneLoader;
            base.Dispose();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
        }

        /// <summary>
        /// A popup displayer with its default queue and a popup context for the screen, as a scene
        /// holds them, so that popups made by the factory are shown.
        /// </summary>
        private static void OpenPopupContext(string screenName)
        {
            GameObject holder = new GameObject("Popups");
            holder.SetActive(false);
            PopupQueue queue = holder.AddComponent<PopupQueue>();
            queue.collectionTag = "default";
            PopupDisplayer displayer = holder.AddComponent<PopupDisplayer>();
            typeof(PopupDisplayer).GetField("collections", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(displayer, new List<PopupCollection> { queue });
            typeof(PopupDisplayer).GetField("defaultCollection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(displayer, queue);
            holder.SetActive(true);
            holder.AddComponent<PopupContext>().identifier = screenName;
        }

        private static void LoadScene(string sceneName)
        {
            if (sceneName != SecureGuestLoginScreen.Name && sceneName != SecureGuestPasswordRetrievalScreen.Name)
            {
                return;
            }
            GameObject view = Resources.Load<GameObject>("Scenes/" + sceneName);
            UnityEngine.Object.Instantiate(view).name = view.name;
        }

        private static T WaitForPopup<T>() where T : Popup
        {
            T popup = null;
            RunFramesUntil(() => (popup = UnityEngine.Object.FindObjectOfType<T>()) != null && popup.isDisplaying);
            return popup;
        }

        [Fact]
        public void AnEmptyAddressIsRefusedAndAKnownOneLeadsToTheRetrievalScreen()
        {
            StandIn.Player player = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidSecureGuest, "eve");
            player.email = "eve@example.org";
            ScreenManager.instance.RequestScreenAsync(SecureGuestLoginScreen.Name);
            GameObject screen = null;
            RunFramesUntil(() => !ScreenManager.instance.isScreenLoading && (screen = GameObject.Find(SecureGuestLoginScreen.Name)) != null);

            OpenPopupContext(SecureGuestLoginScreen.Name);

            Assert.True(UICamera.Click(screen.transform.Find("Form/ForgotPasswordButton").gameObject));
            OneButtonTextInputPopup input = WaitForPopup<OneButtonTextInputPopup>();
            Assert.True(UICamera.Click(input.button));

            OneButtonPopup error = WaitForPopup<OneButtonPopup>();
            Assert.Equal(SecureGuestLocalizationKeys.ResetPasswordEmptyKey.ZLocalize(), error.bodyLabel.text);
            Assert.True(UICamera.Click(error.button));

            input = WaitForPopup<OneButtonTextInputPopup>();
            input.textInput.value = "eve@example.org";
            Assert.True(UICamera.Click(input.button));

            RunFramesUntil(() => ScreenManager.instance.GetCurrentScreen() == SecureGuestPasswordRetrievalScreen.Name
                && !ScreenManager.instance.isScreenLoading);
        }
    }
}
