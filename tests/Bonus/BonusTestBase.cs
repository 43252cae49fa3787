using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Auth;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// The bonus, settings and notification jobs against the game server stand-in: a guest logs
    /// in over EP and the levers the server gives after login are loaded, as PokerRouter does once
    /// the login completes.
    /// </summary>
    public abstract class BonusTestBase : Tests.GameServer.GameServerTestBase
    {
        protected PokerUserData userData;
        protected StandIn.Player player;

        /// <summary>
        /// Warnings and errors the game logged during the test: a failure handler's only trace.
        /// </summary>
        protected readonly List<string> warnings = new List<string>();

        protected BonusTestBase()
        {
            Singleton<Log>.instance.WarningLog += OnWarning;
            Singleton<Log>.instance.ErrorLog += OnWarning;
        }

        /// <summary>
        /// The app's root object as the start scene holds it (its pause and quit events, the
        /// network monitor), for the parts that reach it through Bootstrap.instance.
        /// </summary>
        protected static void OpenBootstrap()
        {
            UnityEngine.GameObject root = new UnityEngine.GameObject("Bootstrap");
            root.SetActive(false);
            root.AddComponent<Wellezo.Casino.Unity.NetReachabilityMonitor>();
            root.AddComponent<SceneBootstrap>();
            root.SetActive(true);
            Assert.IsType<SceneBootstrap>(Bootstrap.instance);
        }

        private sealed class SceneBootstrap : Bootstrap
        {
            protected override void EnableChannelLogs()
            {
            }

            public override void BootstrapAwake()
            {
            }
        }

        private void OnWarning(string channel, string message, string stackTrace)
        {
            lock (warnings)
            {
                warnings.Add(message);
            }
        }

        public override void Dispose()
        {
            Singleton<Wellezo.Casino.Unity.Notifications.CasinoNotificationManager>.Release();
            // The root object's network monitor goes with the scene; requests no longer ask it.
            Wellezo.Zdk.WebRequestManager.Singleton.SetNetStatusInstance(null);
            Wellezo.Zdk.DapiClientV2.Singleton.SetNetStatusInstance(null);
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

            CasinoApp.instance.levers.Set(GetLevers.Name, true);
            bool leversLoaded = false;
            CasinoApp.instance.features.Request<GetLevers>(f => leversLoaded = true, () => leversLoaded = true, true);
            RunFramesUntil(() => leversLoaded);
        }

        /// <summary>
        /// The feature as the program gets it: requested through the app's feature registry.
        /// Null when the registry refuses it (switched off or failed to initialize).
        /// </summary>
        protected T RequestFeature<T>() where T : Feature
        {
            T feature = null;
            bool done = false;
            CasinoApp.instance.features.Request<T>(f => { feature = f; done = true; }, () => done = true);
            RunFramesUntil(() => done);
            return feature;
        }
    }
}
