using System;
using System.Collections.Generic;
using UnityEngine;
using Tests.Infra;
using Wellezo.Casino;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Poker.Notifications;
using Wellezo.Poker.UI.Popups;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Settings
{
    /// <summary>
    /// A start from the login screen for the jobs of the settings area, with the addresses the
    /// device opened (Application.OpenURL) kept, the guest's account on the stand-in server and a
    /// tap path to the settings menu.
    /// </summary>
    public abstract class SettingsTestBase : ProgramStartTestBase
    {
        /// <summary>
        /// Runs before the start (field initializers precede the base constructor): a new process
        /// has no notification manager, while the one an earlier start made listens to that
        /// start's Bootstrap and device listener.
        /// </summary>
        private readonly bool freshNotificationManager = ReleaseNotificationManager();

        private static bool ReleaseNotificationManager()
        {
            Singleton<CasinoNotificationManager>.Release();
            return true;
        }

        /// <summary>The first account of the social network (a guest's by default) on the stand-in server.</summary>
        protected static StandIn.Player Account(int snid = StandIn.Player.SnidGuest)
        {
            lock (StandIn.GameState.instance.sync)
            {
                return StandIn.GameState.instance.FindPlayerBy(p => p.snid == snid);
            }
        }

        /// <summary>Runs frames until the condition, read under the stand-in server's lock, holds.</summary>
        protected static void WaitForServer(Func<bool> condition, string what, float seconds = 10f)
        {
            Assert.True(EngineHost.RunUntil(() =>
            {
                lock (StandIn.GameState.instance.sync)
                {
                    return condition();
                }
            }, seconds), what);
        }

        /// <summary>A guest logs in and opens the settings menu from the lobby.</summary>
        protected static void OpenSettings()
        {
            TapGuestLogin();
            ShowSettings();
        }

        /// <summary>Opens the settings menu from the lobby's button.</summary>
        protected static void ShowSettings()
        {
            Tap("SettingsButton");
            WaitFor("MainPanel");
            // The menu's toggles show the stored settings a frame after it is displayed and the
            // opt-ins the lobby asked for (GET_OPT_IN) have come; a toggle tapped before is not kept.
            Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<SettingsMenu>().isDisplaying, 5f), "the settings menu was not displayed");
            Assert.True(EngineHost.RunUntil(() => CasinoApp.instance.features.GetCached<NotificationSettings>() != null, 10f), "the notification settings were not loaded");
            EngineHost.RunFrame(1f / 30f);
            EngineHost.RunFrame(1f / 30f);
        }
    }
}
