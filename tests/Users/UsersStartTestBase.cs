using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.Poker;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// The sign-in jobs from the start the player makes: besides the fresh start at the login
    /// screen, a test can quit and start again on the same device (Restart). The stand-in's and
    /// the sign-in services' settings a test changes are put back afterwards.
    /// </summary>
    public abstract class UsersStartTestBase : Tests.Infra.ProgramStartTestBase
    {
        public const string XPromoSetting = "ANDROID_PREF_xpromoCreds";

        public override void Dispose()
        {
            StandIn.GameState state = StandIn.GameState.instance;
            state.newPlayersAgeUnconfirmed = false;
            state.newPlayersWarned = false;
            state.termsVersion = 0;
            state.minimumClientVersion = 0f;
            state.latestClientVersion = 0f;
            Environment.SetEnvironmentVariable(XPromoSetting, null);
            FB.SetTestUser(null, null);
            FB.Logout();
            base.Dispose();
        }

        /// <summary>The account the stand-in keeps for the logged-in user.</summary>
        protected static StandIn.Player CurrentPlayer()
        {
            return StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid);
        }

        protected static StandIn.Player CreateSecureGuest(string email, string password)
        {
            StandIn.Player player = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidSecureGuest, email.Substring(0, email.IndexOf('@')));
            player.email = email;
            player.password = password;
            return player;
        }

        /// <summary>
        /// Runs frames until an active label shows the text. A new player's lobby shows the
        /// welcome grant and the server's popups one at a time, in an order that timing decides:
        /// the welcome grant, when it is the one showing, is closed as a user closes what is on top.
        /// </summary>
        protected static void WaitForTextPastWelcome(string text)
        {
            bool welcomeClosed = false;
            Assert.True(EngineHost.RunUntil(() =>
            {
                GameObject close = welcomeClosed ? null : Find("LobbyFtuePopup(Clone)/Content/CloseButton");
                if (close != null)
                {
                    welcomeClosed = UICamera.Click(close);
                }
                return Labels().Exists(l => l.Contains(text));
            }, 20f), "no label shows \"" + text + "\"; labels: " + string.Join(" | ", Labels()));
        }

        /// <summary>Runs frames until a popup of the type shows; returns it.</summary>
        protected static T WaitForPopup<T>() where T : Popup
        {
            T popup = null;
            Assert.True(EngineHost.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<T>()) != null && popup.isDisplaying, 20f),
                "no " + typeof(T).Name + " was shown");
            return popup;
        }
    }
}
