using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Zade;
using Wellezo.Poker.UI.Screens;
using Wellezo.ZAP.Unity;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J56: the credit of a watched rewarded video. The ad manager joins the start scene's
    /// Bootstrap when its levers arrive, so the game is started as the player starts it
    /// (Player.Program.Start, against the stand-in server) before the guest logs in.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class AdCreditTests : EconomyTestBase
    {
        private readonly List<string[]> previousServers = new List<string[]>();
        private readonly Wellezo.Core.ZLogger.Config previousLogConfig = Wellezo.Core.ZLogger.Config.Current;

        public AdCreditTests()
        {
            foreach (ServerConfig.Server server in AppConfig.instance.serverList.servers)
            {
                previousServers.Add(new[] { server.baseUrl, server.ajaxPath, server.imagePath, server.apiUrl });
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Wellezo.Core.ZLogger.Config.Current = previousLogConfig;
            List<ServerConfig.Server> servers = AppConfig.instance.serverList.servers;
            for (int i = 0; i < previousServers.Count; i++)
            {
                servers[i].baseUrl = previousServers[i][0];
                servers[i].ajaxPath = previousServers[i][1];
                servers[i].imagePath = previousServers[i][2];
                servers[i].apiUrl = previousServers[i][3];
            }
            Singleton<Wellezo.Poker.PokerRouter>.Release();
            Singleton<Wellezo.Casino.Unity.Notifications.CasinoNotificationManager>.Release();
        }

        /// <summary>
        /// The credit of a played video goes to the server for validation; the server cannot
        /// confirm the view with the ad network and refuses it, so no chips are added.
        /// </summary>
        [Fact]
        public void WatchedAdsCreditIsRefusedByTheServerAndGrantsNoChips()
        {
            global::Player.Program.Start(host.httpPort);
            RunFramesUntil(() => BehaviorSingleton<ScreenManager>.IsInstanceValid()
                && ScreenManager.instance.GetCurrentScreen() == LoginScreen.Name
                && !ScreenManager.instance.isScreenLoading, 20f);

            LogInGuest();
            ZadeAdManager ads = RequestFeature<ZadeAdManager>();
            Assert.NotNull(ads);
            PokerUserData data = (PokerUserData)CasinoApp.instance.user.userData;
            long chipsBefore = data.totalChips;
            long serverChipsBefore = player.chips;

            AdsRunner.SetTestAd(StandIn.Web.AjaxService.RewardedAdSlot, new Credit("impression-1", "claim", "claim-signature", "payload", "payload-signature"));
            ads.ShowRewardedAd();
            WaitForWarning("ZadeGrantValidationRequest failed");
            Assert.Equal(chipsBefore, data.totalChips);
            Assert.Equal(serverChipsBefore, player.chips);
        }
    }
}
