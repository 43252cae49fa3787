using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Poker.Auth;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J04: a guest logs in through EP GUEST_LOGIN, and the answer fills the poker user data that
    /// the game server login then uses.
    /// </summary>
    public class GuestLoginTests : UsersTestBase
    {
        private const string Answer =
            "{\"GUEST_LOGIN\":{\"err\":1,\"res\":{\"snid\":24,\"uid\":\"70001\",\"zid\":\"9900070001\"," +
            "\"first_name\":\"Guest\",\"last_name\":\"70001\",\"sfx_zid\":\"24:70001\",\"sfx_hash\":\"a1b2c3\",\"chips\":20000," +
            "\"signed_request\":\"sr-70001\"}}}";

        [Fact]
        public void GuestLoginFillsPokerUserDataFromTheAnswer()
        {
            server.Respond = r => new KeyValuePair<int, string>(200, Answer);
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            User user = CasinoApp.instance.user;
            bool completed = false;
            int failedCode = 0;
            user.loginCompleted += u => completed = true;
            user.loginFailed += (u, code, result) => failedCode = code;

            user.LogIn();
            RunFramesUntil(() => completed || failedCode != 0);

            Assert.True(completed);
            Assert.True(user.IsLoggedIn());
            Assert.Equal("24:70001", user.zid);
            PokerUserData data = Assert.IsType<PokerUserData>(user.userData);
            Assert.Equal("24:70001", data.sfxZid);
            Assert.Equal("a1b2c3", data.sfxHash);
            Assert.Equal(24, data.sfxSnid.snid);
            Assert.Equal("Guest", data.firstName);
            Assert.Equal(20000L, data.totalChips);
            Assert.Equal("9900070001", data.zLiveId.zLiveId);
            Assert.Equal("sr-70001", user.signedRequest.token);
            Assert.True(user.CanRestore());
            Assert.True(LocalStorage.instance.GetBool(GuestUser.PlayedAsUnsecureGuestKey, false));

            LoopbackServer.Received request = Assert.Single(server.Requests);
            Assert.Equal("/ep.php", request.Path);
            Assert.Equal(GuestEpAuthRequest.Command, request.Query["cmd"]);
            Assert.True(request.Query.ContainsKey("ipid"));
            Assert.True(request.Form.ContainsKey("trackEP_GUEST_LOGIN"));
        }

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
