using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J10 from the start: once the other ("Classic") app has left its login in its shared
    /// preferences on the device, the next start signs in as that account with no tap and
    /// removes what it read.
    /// </summary>
    public class ClassicXPromoTests : UsersStartTestBase
    {
        [Fact]
        public void AStartSignsInAsTheLoginTheClassicAppLeftAndRemovesIt()
        {
            List<string> removed = new List<string>();
            Application.LogCallback listener = (message, stack, type) =>
            {
                if (message.Contains("AccessSharedPreferences.remove(com.wellezo.livepokerclassic, LivePokerDevicePreferencesSharedWithUnity, xpromoCreds)"))
                {
                    lock (removed)
                    {
                        removed.Add(message);
                    }
                }
            };
            Application.logMessageReceivedThreaded += listener;
            try
            {
                Environment.SetEnvironmentVariable(XPromoSetting, "{\"sn\":1,\"uid\":\"30001\",\"accessToken\":\"token-30001\"}");

                Restart();

                WaitForScreen(LobbyScreen.Name);
                StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.accessToken == "token-30001");
                Assert.NotNull(player);
                Assert.IsType<FacebookUser>(CasinoApp.instance.user);
                Assert.Equal(player.zid, CasinoApp.instance.user.zid);
                Assert.Single(removed);
            }
            finally
            {
                Application.logMessageReceivedThreaded -= listener;
            }
        }
    }
}
