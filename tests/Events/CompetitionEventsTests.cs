using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J67: the event popup's leaderboard request ranks the event's players by mastery points,
    /// marks the player's own row and pads the board to nine rows.
    /// </summary>
    public class CompetitionEventsTests : EventsTestBase
    {
        private const int EventId = 42;

        [Fact]
        public void LeaderboardRanksTheEventsPlayersAndFindsThePlayer()
        {
            LogInToLobby();
            StandIn.Player alice, bob;
            lock (StandIn.GameState.instance.sync)
            {
                alice = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Alice");
                bob = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Bob");
            }
            StandIn.Web.AjaxService.EventsOf(alice).competitionPoints[EventId] = 450;
            StandIn.Web.AjaxService.EventsOf(bob).competitionPoints[EventId + 1] = 900;
            StandIn.Web.AjaxService.EventsOf(player).competitionPoints[EventId] = 120;

            CompetitionEventsLeaderboardDataSource board = null;
            bool failed = false;
            new CompetitionEventsLeaderboardAjaxHandler(EventId).SendRequest(b => board = b, () => failed = true);
            RunFramesUntil(() => board != null || failed);

            Assert.False(failed);
            Assert.Equal(2, board.leaderboardDataCount);
            Assert.Equal(2, board.myRank);
            Assert.Equal(3, board.topLeaders.Count);
            Assert.Equal("Alice", board.topLeaders[0].GetString("n", null));
            Assert.Equal(5, board.topLeaders[0].GetInt("lvl", 0));
            Assert.Equal(2, board.topLeaders[1].GetInt("lvl", 0));
            Assert.False(board.topLeaders[2].Contains("n"));
            Assert.Equal(6, board.leaders.Count);
            Assert.Equal(9, board.leaders[5].GetInt("r", 0));
        }
    }
}
