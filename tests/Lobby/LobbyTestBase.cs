using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.UI.Screens;
using Xunit;

namespace Tests.Lobby
{
    /// <summary>
    /// The lobby jobs as the program runs them against the game server stand-in: a guest logs in
    /// as the login screen's button does it, the router starts the SmartFox session, which logs in
    /// and reaches the lobby, and the screens the router asks for are loaded from their views in
    /// Resources/Scenes as the player loads them.
    /// </summary>
    public abstract class LobbyTestBase : Tests.GameServer.GameServerTestBase
    {
        /// <summary>
        /// The scenes these tests load; others the router asks for (the login screen) are not.
        /// </summary>
        private static readonly HashSet<string> Scenes = new HashSet<string> { "LobbyScreen", "HoldemScreen", "SlotMachineSelectorScreen", "SlotMachineScreen" };

        private readonly Action<string> previousSceneLoader;

        protected LobbyTestBase()
        {
            Singleton<PokerRouter>.Release();
            previousSceneLoader = EngineHost.SceneLoader;
            EngineHost.SceneLoader = LoadScene;
        }

        protected static PokerSession session
        {
            get { return SmartfoxConnectionManager.instance.activeSession as PokerSession; }
        }

        protected static PokerUserData userData
        {
            get { return (PokerUserData)CasinoApp.instance.user.userData; }
        }

        /// <summary>
        /// False leaves the lobby's view unloaded: with it loaded, the table's auto-sit
        /// (SitAtTableOnStart) does not seat the player.
        /// </summary>
        protected virtual bool loadsLobbyScreen
        {
            get { return true; }
        }

        private void LoadScene(string sceneName)
        {
            if (!Scenes.Contains(sceneName) || (!loadsLobbyScreen && sceneName == PokerRouter.LobbyScreenName))
            {
                return;
            }
            GameObject view = Resources.Load<GameObject>("Scenes/" + sceneName);
            if (view != null)
            {
                UnityEngine.Object.Instantiate(view).name = view.name;
            }
        }

        /// <summary>
        /// A guest logs in from the login screen, up to a logged-in session in the lobby room.
        /// </summary>
        protected void LogInToLobby()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            RunFramesUntil(() => session != null && session.isLoggedIn && session.roomId == session.lobbyId);
        }

        /// <summary>
        /// Logs in and waits for the lobby's Hold'em card to show its Play Now stakes.
        /// </summary>
        protected HoldemCard ShowHoldemCard()
        {
            LogInToLobby();
            FillSmartLobbyScript lobby = WaitFor<FillSmartLobbyScript>();
            RunFramesUntil(() => lobby.loadedSmartLobbyCards != null && lobby.GetHoldemTableCard() != null);
            HoldemCard card = lobby.GetHoldemTableCard();
            RunFramesUntil(() => !string.IsNullOrEmpty(card.blindsLabel.text) && !ScreenManager.instance.isScreenLoading);
            return card;
        }

        /// <summary>
        /// The component of the loaded scene objects, once there is one.
        /// </summary>
        protected static T WaitFor<T>(float seconds = 15f) where T : Component
        {
            T found = null;
            RunFramesUntil(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null, seconds);
            return found;
        }

        public override void Dispose()
        {
            Singleton<PokerRouter>.Release();
            EngineHost.SceneLoader = previousSceneLoader;
            // The lobby view's popup displayer is kept across loads: the next test's screens
            // register their own.
            Wellezo.Casino.Unity.UI.Popups.PopupDisplayer displayer = Singleton<Wellezo.Casino.Unity.UI.Popups.PopupManager>.instance.popupDisplayer;
            if (displayer != null)
            {
                UnityEngine.Object.DestroyImmediate(displayer.gameObject);
            }
            Singleton<Wellezo.Casino.Unity.UI.Popups.PopupManager>.Release();
            base.Dispose();
        }
    }
}
