using Wellezo.Casino;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Poker;
using Wellezo.Poker.Features.Mtt;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Xunit;

namespace Tests.Events
{
    /// <summary>
    /// J66: the MTT feature loads the next tournament, the join seats the player at a table of
    /// that tournament on the MTT server, and the server's state updates move the tournament on.
    /// </summary>
    public class MttTests : EventsTestBase
    {
        [Fact]
        public void TournamentLoadsJoinsAndFollowsTheServersStateUpdates()
        {
            LogInToLobby();
            EnableFeatures(MttFeature.Name, PokerTableFeature.Name);

            MttFeature mtt = RequestFeature<MttFeature>();

            Assert.NotNull(mtt);
            Assert.Equal(global::GameServer.Web.AjaxService.MttGroupId.ToString(), mtt.tournamentId);
            Assert.Equal(MttState.CheckingIn, mtt.currentGameState);
            Assert.True(mtt.IsJoinable());
            Assert.InRange(mtt.countdownTimeInSeconds, 0, global::GameServer.Web.AjaxService.MttIntervalMinutes * 60);
            Assert.Equal("Hourly Freeroll", mtt.infoDictionary.GetString("title", null));

            mtt.FindMultiTableTournament();
            PokerTableFeature table = null;
            RunFramesUntil(() => (table = CasinoApp.instance.features.GetCached<PokerTableFeature>()) != null
                && table.tableStateMachine != null);
            Assert.Equal(ServerInformation.ServerType.Mtt, session.currentServer.serverType);
            Assert.Equal(TableConfiguration.GameType.Mtt, table.table.config.gameType);

            MttState refreshedTo = MttState.Unknown;
            mtt.SubscribeToStateRefresh((oldState, newState) => refreshedTo = newState);
            Push("%xt%mttStateUpdate%" + session.roomId + "%{\"mtt\":{\"s\":\"inProgress\",\"p\":40,\"r\":3,\"a\":5000,\"l\":12000}}%");
            RunFramesUntil(() => refreshedTo != MttState.Unknown);

            Assert.Equal(MttState.InProgress, refreshedTo);
            Assert.True(mtt.isInProgress);
            Assert.Equal(3, mtt.mttModel.currentUserRank);
            Assert.Equal(40, mtt.mttModel.playersRemaining);
        }
    }
}
