using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Smartfox.States;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// The loyalty, league, challenge and tournament jobs run as the poker app against the game
    /// server stand-in: a guest logs in through the router, which opens the SmartFox session
    /// (server list, socket, login, lobby) the way the game does after its login screen.
    /// </summary>
    public abstract class EventsTestBase : Tests.GameServer.GameServerTestBase
    {
        protected EventsTestBase()
        {
            Singleton<PokerRouter>.Release();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
        }

        protected PokerSession session
        {
            get { return SmartfoxConnectionManager.instance.activeSession as PokerSession; }
        }

        protected StandIn.Player player
        {
            get
            {
                PokerUserData data = (PokerUserData)CasinoApp.instance.user.userData;
                return StandIn.GameState.instance.FindPlayer(data.sfxZid);
            }
        }

        /// <summary>
        /// The guest login of the login screen, then the session the router opens for it, up to
        /// the lobby (LobbyState, the lobby room joined, the lobby screen loaded: objects made
        /// before it would go with the scene it replaces).
        /// </summary>
        protected void LogInToLobby()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            bool failed = false;
            CasinoApp.instance.user.loginFailed += (u, code, result) => failed = true;
            CasinoApp.instance.user.LogIn();
            RunFramesUntil(() => failed || (session != null && session.isLoggedIn && session.roomId == PokerSession.LobbyRoomId
                && session.stateMachine.currentState is LobbyState
                && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScreen"
                && !Wellezo.Casino.Unity.BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.isScreenLoading));
            Assert.False(failed);
        }

        /// <summary>
        /// Turns the named features on, as the levers answer does after login.
        /// </summary>
        protected static void EnableFeatures(params string[] names)
        {
            foreach (string name in names)
            {
                CasinoApp.instance.levers.Set(name, true);
            }
        }

        /// <summary>
        /// A popup displayer with its default queue, as a scene holds it, and a popup context for
        /// the lobby screen, so that popups made by the factory are shown.
        /// </summary>
        protected static void OpenLobbyPopupContext()
        {
            GameObject screen = new GameObject("LobbyScreen");
            screen.SetActive(false);
            PopupQueue queue = screen.AddComponent<PopupQueue>();
            queue.collectionTag = "default";
            PopupDisplayer displayer = screen.AddComponent<PopupDisplayer>();
            typeof(PopupDisplayer).GetField("collections", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(displayer, new List<PopupCollection> { queue });
            typeof(PopupDisplayer).GetField("defaultCollection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(displayer, queue);
            screen.SetActive(true);
            screen.AddComponent<Camera>();
            screen.AddComponent<UICamera>();
            PopupContext context = screen.AddComponent<PopupContext>();
            context.identifier = "LobbyScreen";
        }

        /// <summary>
        /// Sends a packet from the stand-in to this player's socket, as the game server pushes it.
        /// </summary>
        protected void Push(string message)
        {
            StandIn.Sfx.SfxServer.instance.FindClient(player).Send(message);
        }

        public override void Dispose()
        {
            Singleton<PokerRouter>.Release();
            base.Dispose();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
        }
    }
}
