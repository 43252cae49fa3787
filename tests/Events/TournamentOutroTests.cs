using Wellezo.Casino;
using Wellezo.Poker;
using Wellezo.Poker.Features.SitNGo;
using Wellezo.Poker.Features.TournamentOutros;
using Wellezo.Poker.Table;
using Xunit;

namespace Tests.Events
{
    /// <summary>
    /// J68: on the first table state of a tournament table the outro feature asks the server for
    /// the outros of that table, and each finishing place gets the outro of the nearest rank at
    /// or above it.
    /// </summary>
    public class TournamentOutroTests : EventsTestBase
    {
        [Fact]
        public void SitNGoTableLoadsTheOutroForEachFinishingPlace()
        {
            LogInToLobby();
            EnableFeatures(SitNGoFeature.Name, PokerTableFeature.Name, TournamentOutroFeature.Name);
            TournamentOutroFeature outros = RequestFeature<TournamentOutroFeature>();
            Assert.NotNull(outros);
            Assert.NotNull(RequestFeature<SitNGoFeature>());

            Singleton<PokerRouter>.instance.RequestDestination(SitNGoFeature.FindSitNGoDestinationName);
            RunFramesUntil(() => outros.numberOfTreatments > 0);

            PokerTableFeature table = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            Assert.Equal(6, table.table.numberOfSeats);
            Assert.Equal(3, outros.numberOfTreatments);
            Assert.StartsWith("You won", outros.GetTreatmentForRank(1).serverData.GetString("tt", null));
            Assert.Equal(3u, outros.GetTreatmentForRank(2).eligibleRankForConfig);
            Assert.Equal(6u, outros.GetTreatmentForRank(5).eligibleRankForConfig);
            Assert.Equal("NormalOutroPopup", outros.GetTreatmentForRank(6).outroPrefabName);
            Assert.Null(outros.GetTreatmentForRank(7));
        }
    }
}
