using System.Web;
using UnityEngine;
using Wellezo.ZAP.Unity;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J57: the lobby's first load, the app entry, asks the ad service for the prestitial, which
    /// shows the ad the test gives its slot; the lobby's More Games button shows with the server's
    /// badge; a tap shows the games list (an ad the test gives the slot), its badge impression
    /// goes to the server, which takes the badge away.
    /// </summary>
    public class MoreGamesTests : EconomyStartTestBase
    {
        [Fact]
        public void ShownListClearsItsBadge()
        {
            AdsRunner.SetTestAd(StandIn.Web.AjaxService.PrestitialAdSlot, null);
            TapGuestLogin();
            Assert.True(EngineHost.RunUntil(() => web.BodiesTo("/ztrack.php").Exists(b => HttpUtility.UrlDecode(b).Contains("\"zade_prestitial\",\"class\":\"poker_prestitial\",\"family\":\"\",\"genus\":\"view\"")), 20f),
                "the prestitial ad was not shown");
            WaitForText("New");
            AdsRunner.SetTestAd(StandIn.Web.AjaxService.MoreGamesAdSlot, null);
            Tap("MoreGamesButton/Button");
            Assert.True(EngineHost.RunUntil(() => Find("MoreGamesButton/Button/Badge") == null, 10f), "the badge stayed");
            Assert.Equal(1, RequestsTo("Zade_MglPressed"));
        }
    }
}
