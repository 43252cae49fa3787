using Wellezo.Casino;
using Wellezo.Casino.Features.Ftue;
using Wellezo.Poker.Features.LuckyBonus;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J25: a new player's first-time experience loads from the server with the welcome grant
    /// unseen; claiming it (as the lobby FTUE popup's claim button does) grants the chips once and
    /// marks the introduction seen, here and on the server.
    /// </summary>
    public class LobbyFtueTests : LobbyTestBase
    {
        [Fact]
        public void WelcomeGrantIsGivenOnceAndMarksTheIntroductionSeen()
        {
            LogInToLobby();
            StandIn.Player player = StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid);
            long chipsBefore = player.chips;

            FtueFeature ftue = null;
            CasinoApp.instance.features.Request<FtueFeature>(feature => ftue = feature);
            RunFramesUntil(() => ftue != null);
            Assert.False(ftue.IsFtueKeySeen("appEntryGrantPopup"));
            Assert.False(ftue.IsFtueComplete());

            LuckyBonusReplacementGrant grant = null;
            CasinoApp.instance.features.Request<LuckyBonusReplacementGrant>(feature => grant = feature);
            RunFramesUntil(() => grant != null);
            bool? granted = null;
            long amount = -1;
            grant.lobbyFtueBonusGranted += (successful, grantAmount) => { granted = successful; amount = grantAmount; };

            grant.GrantLobbyFtueBonus();
            RunFramesUntil(() => granted.HasValue);
            Assert.True(granted.Value);
            Assert.Equal(StandIn.Web.AjaxService.WelcomeGrant, amount);
            Assert.Equal(chipsBefore + amount, player.chips);
            Assert.True(ftue.IsFtueKeySeen("appEntryGrantPopup"));
            RunFramesUntil(() => player.ftueSeen.ContainsKey("appEntryGrantPopup"));

            // A second claim is refused: no chips, and the listeners hear of the failure.
            granted = null;
            grant.GrantLobbyFtueBonus();
            RunFramesUntil(() => granted.HasValue);
            Assert.False(granted.Value);
            Assert.Equal(0L, amount);
            Assert.Equal(chipsBefore + StandIn.Web.AjaxService.WelcomeGrant, player.chips);
        }
    }
}
