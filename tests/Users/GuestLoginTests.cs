using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J04 and J01 by taps: the login screen's guest button logs the device's guest account in
    /// and reaches the lobby; the next start on the device restores that session with no tap.
    /// </summary>
    public class GuestLoginTests : UsersStartTestBase
    {
        [Fact]
        public void TheGuestButtonLogsTheDeviceInAndTheNextStartRestoresTheSession()
        {
            TapGuestLogin();
            StandIn.Player player = StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest && p.ipid == DeviceInfo.currentDevice.uniqueDeviceId);
            Assert.NotNull(player);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);

            Restart();

            WaitForScreen(LobbyScreen.Name);
            Assert.IsType<GuestUser>(CasinoApp.instance.user);
            Assert.Equal(player.zid, CasinoApp.instance.user.zid);
            Assert.Null(Find("GuestLoginButton"));
        }
    }

    /// <summary>
    /// J04's refusal: a guest login the server refuses fails with the server's code and leaves
    /// nothing to restore.
    /// </summary>
    public class GuestLoginRefusalTests : UsersTestBase
    {
        [Fact]
        public void RefusedGuestLoginFailsWithTheServersCode()
        {
            server.Respond = r => new KeyValuePair<int, string>(200, "{\"GUEST_LOGIN\":{\"err\":-3}}");
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            User user = CasinoApp.instance.user;
            bool completed = false;
            int failedCode = 0;
            user.loginCompleted += u => completed = true;
            user.loginFailed += (u, code, result) => failedCode = code;

            user.LogIn();
            RunFramesUntil(() => completed || failedCode != 0);

            Assert.False(completed);
            Assert.Equal(-3, failedCode);
            Assert.False(user.IsLoggedIn());
            Assert.False(user.CanRestore());
        }
    }
}
