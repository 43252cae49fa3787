using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Poker.Auth;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J05: a Facebook login takes the token of the Facebook sign-in to EP OAUTH2, whose answer
    /// fills the poker user data; the token is kept for the next start.
    /// </summary>
    public class FacebookLoginTests : UsersTestBase
    {
        private const string Answer =
            "{\"OAUTH2\":{\"err\":1,\"res\":{\"snid\":1,\"uid\":\"10001\",\"zid\":\"9900010001\",\"first_name\":\"Ann\"," +
            "\"last_name\":\"Lee\",\"is_app_user\":true,\"sfx_zid\":\"1:10001\",\"sfx_hash\":\"f00d\"}}}";

        [Fact]
        public void FacebookSignInTokenLogsInThroughOAuth2()
        {
            server.Respond = r => new KeyValuePair<int, string>(200, Answer);
            FB.SetTestUser("10001", "token-10001");
            CasinoApp.instance.SetupUserInstance<FacebookUser>();
            User user = CasinoApp.instance.user;
            bool completed = false;
            bool ended = false;
            user.loginCompleted += u => { completed = true; ended = true; };
            user.loginFailed += (u, code, result) => ended = true;
            user.loginCancelled += u => ended = true;

            user.LogIn();
            RunFramesUntil(() => ended);

            Assert.True(completed);
            Assert.Equal("1:10001", user.zid);
            PokerUserData data = Assert.IsType<PokerUserData>(user.userData);
            Assert.Equal("Ann Lee", data.fullName);
            Assert.True(data.isAppUser);
            Assert.Equal("1:10001", data.sfxZid);
            Assert.Equal("f00d", data.sfxHash);
            Assert.True(user.CanRestore());

            LoopbackServer.Received request = Assert.Single(server.Requests);
            Assert.Equal("OAUTH2", request.Query["cmd"]);
            Assert.Equal("token-10001", request.Query[FacebookUser.AccessTokenKey]);
            Assert.Equal("0", request.Query["guest2fb"]);
        }

        [Fact]
        public void ClosingTheFacebookDialogCancelsTheLogin()
        {
            FB.SetTestUser(null, null);
            CasinoApp.instance.SetupUserInstance<FacebookUser>();
            User user = CasinoApp.instance.user;
            bool cancelled = false;
            user.loginCancelled += u => cancelled = true;

            user.LogIn();

            Assert.True(cancelled);
            Assert.False(user.IsLoggedIn());
            Assert.Empty(server.Requests);
        }

        public override void Dispose()
        {
            FB.SetTestUser(null, null);
            FB.Logout();
            base.Dispose();
        }
    }
}
