using Wellezo.Casino.Auth;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J02 by taps: the start asks for the Facebook app id, which the Facebook sign-in then uses,
    /// and the lobby a guest reaches asks for the player's experiments.
    /// </summary>
    public class ServerConfigTests : UsersStartTestBase
    {
        [Fact]
        public void TheStartTakesTheAppIdAndTheLobbyAsksForTheExperiments()
        {
            TapGuestLogin();

            Assert.True(UnityEngine.EngineHost.RunUntil(() => web.BodiesTo("/ajax/Experiments_GetExperimentsForUser.php").Count > 0, 10f),
                "the experiments were not asked for");
            Assert.NotEmpty(web.BodiesTo("/ajax/FacebookAppId_Get.php"));
            Assert.Equal(global::GameServer.Web.AjaxService.FacebookAppId, FacebookUtility.appId);
        }
    }
}
