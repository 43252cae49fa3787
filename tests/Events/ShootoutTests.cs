using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Features.Shootout;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J65: the shootout feature loads the shootouts and the player's round in each from the
    /// server, and the shootout destination asks for the chosen shootout's state and seats the
    /// player at a table of its round on the shootout server.
    /// </summary>
    public class ShootoutTests : EventsTestBase
    {
        [Fact]
        public void FindShootoutSeatsThePlayerAtTheChosenShootoutsRound()
        {
            LogInToLobby();
            StandIn.Web.AjaxService.EventsOf(player).shootoutRounds[12] = 2;
            EnableFeatures(ShootoutFeature.Name, PokerTableFeature.Name);

            ShootoutFeature shootout = RequestFeature<ShootoutFeature>();

            Assert.NotNull(shootout);
            Assert.Equal(11, shootout.shootoutConfig.id);
            Assert.Equal(1000, shootout.shootoutConfig.setupData.shootoutEntryAmount);
            Assert.Equal(25, shootout.shootoutConfig.setupData.skipCosts[3].amount);
            Assert.Equal(1, shootout.shootoutConfig.userData.currentRound);
            Assert.Equal(2, shootout.GetShootoutConfig(12).userData.currentRound);

            Singleton<PokerRouter>.instance.RequestDestination(ShootoutFeature.DestinationName,
                new CheckableDictionary(new Dictionary<string, object> { { ShootoutFeature.ShootoutConfigIdKey, 12 } }));
            PokerTableFeature table = null;
            RunFramesUntil(() => (table = CasinoApp.instance.features.GetCached<PokerTableFeature>()) != null
                && table.tableStateMachine != null);

            Assert.Equal(ServerInformation.ServerType.Shootout, session.currentServer.serverType);
            Assert.Equal(TableConfiguration.GameType.Tournament, table.table.config.gameType);
            Assert.Equal(12, shootout.latestShootoutConfig.id);
            Assert.Equal(2, table.table.config.shootoutRound);
            Assert.Equal("shootout", StandIn.GameState.instance.GetRoom(player.roomId).tableType);
        }

        /// <summary>
        /// A skip to round 3 the player's gold can't cover is refused; with the gold it is paid,
        /// and the player is seated at a round 3 table.
        /// </summary>
        [Fact]
        public void SkippingToARoundWithGoldPaysItAndSeatsThePlayerThere()
        {
            LogInToLobby();
            EnableFeatures(ShootoutFeature.Name, PokerTableFeature.Name);
            Assert.NotNull(RequestFeature<ShootoutFeature>());
            player.gold = 20;

            bool? joined = null;
            BuyIntoShootoutRoundCommand.SkipToRoundWithGold(3, 11, () => joined = true, () => joined = false);
            RunFramesUntil(() => joined != null);
            Assert.False(joined);
            Assert.Equal(20, player.gold);

            player.gold = 30;
            joined = null;
            BuyIntoShootoutRoundCommand.SkipToRoundWithGold(3, 11, () => joined = true, () => joined = false);
            PokerTableFeature table = null;
            RunFramesUntil(() => joined != null && (joined == false || ((table = CasinoApp.instance.features.GetCached<PokerTableFeature>()) != null
                && table.tableStateMachine != null)));

            Assert.True(joined);
            Assert.Equal(5, player.gold);
            Assert.Equal(3, table.table.config.shootoutRound);
        }
    }
}
