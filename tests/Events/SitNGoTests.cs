using Wellezo.Casino;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker;
using Wellezo.Poker.Features.SitNGo;
using Wellezo.Poker.Smartfox.States;
using Wellezo.Poker.Table;
using Xunit;

namespace Tests.Events
{
    /// <summary>
    /// J64: the sit and go destination moves the session to the sit and go server, finds a
    /// tournament table at the feature's stakes and sits the player there; a buy-in the player
    /// can't pay is refused and goes to the sit and go failure destination.
    /// </summary>
    public class SitNGoTests : EventsTestBase
    {
        [Fact]
        public void FindSitNGoJoinsATournamentTableOnTheSitNGoServer()
        {
            LogInToLobby();
            EnableFeatures(SitNGoFeature.Name, PokerTableFeature.Name);
            SitNGoFeature sitNGo = RequestFeature<SitNGoFeature>();
            Assert.NotNull(sitNGo);
            Assert.True(sitNGo.usingDefaultValues);

            Singleton<PokerRouter>.instance.RequestDestination(SitNGoFeature.FindSitNGoDestinationName);
            PokerTableFeature table = null;
            RunFramesUntil(() => (table = CasinoApp.instance.features.GetCached<PokerTableFeature>()) != null
                && table.tableStateMachine != null);

            Assert.Equal(ServerInformation.ServerType.SitNGo, session.currentServer.serverType);
            Assert.Equal(TableConfiguration.GameType.Tournament, table.table.config.gameType);
            Assert.Equal(sitNGo.minimumBuyIn, table.table.config.minimumBuyIn);
        }

        [Fact]
        public void BuyInAboveThePlayersChipsFailsToTheSitNGoFailureDestination()
        {
            LogInToLobby();
            player.chips = 10;
            EnableFeatures(SitNGoFeature.Name);
            Assert.NotNull(RequestFeature<SitNGoFeature>());
            string failure = null;
            Singleton<PokerRouter>.instance.AddDestination(SitNGoFeature.FindFailureDestinationName, (destination, data) => failure = (string)data);

            Singleton<PokerRouter>.instance.RequestDestination(SitNGoFeature.FindSitNGoDestinationName);
            RunFramesUntil(() => failure != null);

            Assert.Equal("findtable.failed.insufficientChips", failure);
            Assert.IsType<LobbyState>(session.stateMachine.currentState);
        }
    }
}
