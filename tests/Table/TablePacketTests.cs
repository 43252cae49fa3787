/*
 * Drives the table state machine by writing raw game-server messages into a loopback socket, then
 * checks the PokerTableModel and the events the machine fires. Each test calls SeatUserAtTable
 * first: it creates a guest whose zid matches seat 0, connects the session, waits for the table
 * feature, configures the table and subscribes a Recorder. It then sends the table state, which
 * moves the machine from TableSetupState to PlayingState. Each later ServerSends call blocks until
 * a model field or a recorded event shows that the message was dispatched.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;
using Xunit;

namespace Tests.Table
{
    /// <summary>
    /// J29: the game server's table messages, read by the SmartFox session and handed to the table
    /// state machine, change the table model that the table's scripts read, and fire the events
    /// they redraw on.
    /// </summary>
    public class TablePacketTests : TableTestBase
    {
        /// <summary>
        /// Equal to the zid of seat 0 in TableStateMessage, which is what lets the model report the
        /// user as seated at seat 0.
        /// </summary>
        private const string UserZid = "1:100";

        /// <summary>
        /// Three players sit at seats 0, 2 and 4, each with a stack of 1000. The dealer is seat 4,
        /// and the blinds of 10 and 20 match those given to SetUpTable, so seat 0 posts the small
        /// blind and seat 2 the big blind.
        /// </summary>
        private const string TableStateMessage =
            "%xt%tableState%7%{\"players\":[" +
            "{\"seat\":0,\"zid\":\"1:100\",\"name\":\"Me\",\"stack\":1000,\"bankroll\":5000}," +
            "{\"seat\":2,\"zid\":\"1:200\",\"name\":\"Bo\",\"stack\":1000,\"bankroll\":5000}," +
            "{\"seat\":4,\"zid\":\"1:300\",\"name\":\"Cy\",\"stack\":1000,\"bankroll\":5000}]," +
            "\"dealer\":4,\"action\":-1,\"sb\":10,\"bb\":20}%";

        /// <summary>
        /// Listens to every state machine event: names keeps them in arrival order, and last keeps
        /// only the newest payload for each name.
        /// </summary>
        private sealed class Recorder : IEventListener
        {
            public readonly List<string> names = new List<string>();
            public readonly Dictionary<string, CheckableDictionary> last = new Dictionary<string, CheckableDictionary>();

            public void OnGameEvent(string eventName, CheckableDictionary data)
            {
                names.Add(eventName);
                // A repeated event overwrites the earlier payload, so assertions on last read the
                // most recent one, such as the latest TurnChanged.
                last[eventName] = data;
            }
        }

        private PokerTableFeature feature;
        private Recorder events;

        /// <summary>
        /// Valid only after SeatUserAtTable has assigned feature.
        /// </summary>
        private PokerTableModel table
        {
            get { return feature.table; }
        }

        private void SeatUserAtTable()
        {
            // The user and its zid must exist before the table state arrives, or seat 0 would not
            // be matched to the user.
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            ((PokerUserData)CasinoApp.instance.user.userData).sfxZid = UserZid;
            ConnectSession();

            // The feature arrives through a callback, so frames are run until the callback has
            // assigned the field.
            CasinoApp.instance.features.Request<PokerTableFeature>(f => feature = f);
            RunFramesUntil(() => feature != null);
            // Blinds are given as longs, matching the long stacks and pots the assertions compare
            // against.
            feature.SetUpTable(new CheckableDictionary(new Dictionary<string, object>
            {
                { TableConfiguration.NumberOfSeatsKey, 6 },
                { TableConfiguration.SmallBlindKey, 10L },
                { TableConfiguration.BigBlindKey, 20L },
                { TableConfiguration.GameTypeKey, "Challenge" },
                { TableConfiguration.ServerTypeKey, "Normal" }
            }));
            // Subscribing before the table state is sent is what lets the RefreshTable event be
            // caught.
            events = new Recorder();
            feature.tableStateMachine.SubscribeToAllEvents(events);
            Assert.Equal(TableSetupState.StateName, feature.tableStateMachine.currentState.name);

            // RefreshTable marks that the table state was applied; the test then expects
            // PlayingState.
            ServerSends(TableStateMessage, () => events.names.Contains(FSMEvents.RefreshTable));
        }

        [Fact]
        public void DealBetFoldAndDefaultWinChangeSeatsPotAndAction()
        {
            SeatUserAtTable();
            Assert.Equal(PlayingState.StateName, feature.tableStateMachine.currentState.name);
            Assert.True(table.isUserSeated);
            Assert.Equal(0, table.userSeat);
            Assert.Equal(3, table.numPlayersAtTable);
            Assert.False(table.isHandInProgress);

            // Deal: the user (seat 0) gets the ace and king of spades and is the small blind;
            // seat 2 posts the big blind and seat 4 acts first.
            ServerSends("%xt%dealHoles%7%0%14%3%13%3%0%0%2%4%", () => events.names.Contains(FSMEvents.NewHandDealt));
            Assert.True(table.isHandInProgress);
            Assert.Equal(new List<int> { 0, 2, 4 }, table.seatsDealtInThisHand);
            Assert.Equal(Card.Rank.Ace, table.holeCardsBySeat[0][0].rank);
            Assert.True(table.UserSeatedWithHoleCards());
            // 990 is the 1000 stack less the 10 small blind, and 980 is the 1000 stack less the 20
            // big blind.
            Assert.Equal(990L, table.UserPlayer.tableStack);
            Assert.Equal(980L, table.GetPlayerBySeat(2).tableStack);
            Assert.Equal(4, table.seatWithAction);
            // The pot is 10 + 20 = 30, and the user owes 20 - 10 = 10 to call.
            Assert.Equal(30L, table.potTotal);
            Assert.Equal(10L, table.callAmount);
            Assert.Equal(4, events.last[FSMEvents.TurnChanged].GetInt(TableState.MarkTurnSeatKey, -1));

            // Seat 4 raises to 60; the action comes to the user, who must add 50 to call.
            ServerSends("%xt%bet%7%4%60%940%", () => table.seatWithAction == 0);
            Assert.True(table.isUserSeatWithAction);
            // Seat 4 has raised to 60 and the user has posted 10, so the user must add 60 - 10 =
            // 50 to call.
            Assert.Equal(50L, table.callAmount);
            Assert.True(table.canCall);
            Assert.Equal(100L, table.minimumRaise);
            Assert.Equal(1000L, table.maximumRaise);
            // The pot now holds 10 + 20 + 60 = 90.
            Assert.Equal(90L, events.last[FSMEvents.PotsUpdated].GetLong(TableState.PotTotalKey, 0L));

            // The user calls and seat 2 folds: the betting round is over.
            ServerSends("%xt%call%7%0%60%940%", () => table.seatWithAction == 2);
            Assert.Equal(PlayerData.BetAction.Call, table.UserPlayer.lastBetActionTakenThisRound);
            ServerSends("%xt%fold%7%2%", () => events.names.Contains(FSMEvents.OnFold));
            Assert.Equal(new List<int> { 0, 4 }, table.seatsStillInHand);
            Assert.False(table.IsInHand(2));
            // With only two players left and the round complete, no seat holds the action.
            Assert.Equal(-1, table.seatWithAction);

            // The flop takes the bets into the pot; the first seat after the dealer acts.
            ServerSends("%xt%flop%7%2%0%7%1%12%2%", () => events.names.Contains(FSMEvents.OnFlop));
            Assert.Equal(3, table.activeCommunityCardCount);
            // The flop gathers the bets into the pot: 60 from the user, 60 from seat 4 and seat
            // 2's 20, which makes 140.
            Assert.Equal(140L, table.potSize);
            Assert.Equal(0, table.seatWithAction);

            // Seat 4 folds after the user checks: the user wins the pot without a showdown.
            ServerSends("%xt%call%7%0%0%940%", () => table.seatWithAction == 4);
            ServerSends("%xt%fold%7%4%", () => table.seatsStillInHand.Count == 1);
            // The payout is 940 + 140 = 1080, which is the new stack in the message.
            ServerSends("%xt%defaultWinner%7%0%1080%0%", () => events.names.Contains(FSMEvents.DefaultWinnerShown));
            Assert.Equal(WinState.StateName, feature.tableStateMachine.currentState.name);
            Assert.False(table.isHandInProgress);
            Assert.Same(table.UserPlayer, table.defaultWinner);
            Assert.Equal(1080L, table.UserPlayer.tableStack);
            Assert.Equal(140L, table.UserPlayer.lastPotWon);
            Assert.Equal(new List<int> { 0 }, table.seatsWhoWonLastPot);
            Assert.Equal(140L, events.last[FSMEvents.DefaultWinnerShown].GetLong(TableState.PotTotalKey, 0L));

            // The table is cleared for the next hand.
            ServerSends("%xt%clear%7%", () => events.names.Contains(FSMEvents.ClearTable));
            // The clear message returns the machine from WinState to PlayingState and empties the
            // hand's data.
            Assert.Equal(PlayingState.StateName, feature.tableStateMachine.currentState.name);
            Assert.Equal(0, table.activeCommunityCardCount);
            Assert.Null(table.defaultWinner);
            Assert.Empty(table.seatsDealtInThisHand);
        }

        [Fact]
        public void ShowdownNamesTheWinnersBestHand()
        {
            SeatUserAtTable();
            ServerSends("%xt%dealHoles%7%0%14%3%13%3%0%0%2%4%", () => events.names.Contains(FSMEvents.NewHandDealt));
            // Each of the three players puts in 20, so the river pot is 3 × 20 = 60.
            ServerSends("%xt%call%7%4%20%980%", () => table.seatWithAction == 0);
            ServerSends("%xt%call%7%0%20%980%", () => table.seatWithAction == 2);
            ServerSends("%xt%call%7%2%20%980%", () => table.seatWithAction == -1);
            ServerSends("%xt%flop%7%14%1%8%0%6%2%", () => table.activeCommunityCardCount == 3);
            ServerSends("%xt%street%7%4%3%", () => table.activeCommunityCardCount == 4);
            ServerSends("%xt%river%7%2%2%", () => events.names.Contains(FSMEvents.OnRiver));
            Assert.Equal(60L, table.potSize);

            // The user (ace, king) beats seat 2 (ace, queen) on the kicker.
            ServerSends("%xt%winners%7%0%1040%60%14%3%13%3%2%980%0%14%0%12%0%", () => events.names.Contains(FSMEvents.WinnersShown));
            Assert.Equal(WinState.StateName, feature.tableStateMachine.currentState.name);
            PokerWinner winner = Assert.Single(table.winnerList);
            Assert.Equal(0, winner.seatNumber);
            Assert.Equal(1040L, table.UserPlayer.tableStack);
            Assert.Equal(60L, table.UserPlayer.lastPotWon);
            Assert.Equal(Card.Rank.King, winner.kickerCard.rank);
            Assert.Equal(Card.Rank.Ace, winner.handCards[0].rank);
            Assert.True(table.HoleCardsAreRevealed(2));
            Assert.Equal(new List<int> { 0 }, table.seatsWhoWonLastPot);
        }
    }
}
