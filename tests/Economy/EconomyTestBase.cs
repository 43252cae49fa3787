using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Auth;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// The economy jobs against the game server stand-in: a guest logs in over EP and the levers
    /// the server gives after login are loaded, as PokerRouter does once the login completes.
    /// </summary>
    public abstract class EconomyTestBase : Tests.GameServer.GameServerTestBase
    {
        protected PokerUserData userData;
        protected StandIn.Player player;

        /// <summary>
        /// Warnings and errors the game logged during the test: a failure handler's only trace.
        /// </summary>
        protected readonly List<string> warnings = new List<string>();

        protected EconomyTestBase()
        {
            Singleton<Log>.instance.WarningLog += OnWarning;
            Singleton<Log>.instance.ErrorLog += OnWarning;
        }

        private void OnWarning(string channel, string message, string stackTrace)
        {
            lock (warnings)
            {
                warnings.Add(message);
            }
        }

        protected void WaitForWarning(string fragment)
        {
            RunFramesUntil(() => { lock (warnings) { return warnings.Exists(w => w.Contains(fragment)); } });
        }

        public override void Dispose()
        {
            Singleton<Log>.instance.WarningLog -= OnWarning;
            Singleton<Log>.instance.ErrorLog -= OnWarning;
            base.Dispose();
        }

        protected void LogInGuest()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            User user = CasinoApp.instance.user;
            bool completed = false;
            int failedCode = 0;
            user.loginCompleted += u => completed = true;
            user.loginFailed += (u, code, result) => failedCode = code;
            user.LogIn();
            RunFramesUntil(() => completed || failedCode != 0);
            Assert.True(completed, "guest login failed with code " + failedCode);
            userData = (PokerUserData)user.userData;
            player = StandIn.GameState.instance.FindPlayer(userData.sfxZid);

            bool leversLoaded = false;
            CasinoApp.instance.features.Request<GetLevers>(f => leversLoaded = true, () => leversLoaded = true, true);
            RunFramesUntil(() => leversLoaded);
        }

        protected static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                UnityEngine.EngineHost.RunFrame(1f / 30f);
            }
        }
    }
}
