using System.Linq;
using Wellezo.Casino;
using Wellezo.Poker;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J26, J27, J29, J31: the player sits at a Play Now table and plays hands against the
    /// stand-in's house player.
    /// </summary>
    public class TablePlayTests : TablePlayTestBase
    {
        private StandIn.Room ServerRoom()
        {
            return StandIn.GameState.instance.rooms.Values.First(r => r.id == session.roomId);
        }

        private StandIn.Seat ServerSeat()
        {
            return ServerRoom().seats.First(s => s.zid == CasinoApp.instance.user.zid);
        }

        private void SitAndWaitForTurn()
        {
            LogInToLobby();
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated && table.isUserSeatWithAction, 20f);
        }

        [Fact]
        public void AutoSitBuysInForTheTableMaximumCappedByTheBankroll()
        {
            LogInToLobby();
            long bankroll = userData.totalChips;
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated, 20f);

            long expected = System.Math.Min(bankroll, table.config.maximumBuyIn);
            Assert.Equal(expected, table.UserPlayer.tableStack);
            Assert.Equal(expected, ServerSeat().stack);
            Assert.Equal(bankroll - expected, StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid).chips);
        }

        [Fact]
        public void RaiseCallAndFoldAreSentOnlyOnTheUsersTurn()
        {
            SitAndWaitForTurn();
            long bigBlind = table.config.bigBlind;

            // A raise to three big blinds: the server takes it and the table shows the bet.
            feature.Raise(3 * bigBlind);
            Assert.True(table.hasUserPerformedActionOnClient);
            RunRealTimeUntil(() => table.UserPlayer.currentBet == 3 * bigBlind);
            Assert.Equal(ServerSeat().stack, table.UserPlayer.tableStack);

            // Out of turn nothing goes out: the house has the action now.
            Assert.False(table.isUserSeatWithAction);
            feature.Fold();
            Assert.False(table.hasUserPerformedActionOnClient);

            // On the next turn the player folds and the house wins by default.
            RunRealTimeUntil(() => table.isUserSeatWithAction && table.isUserInHand, 20f);
            feature.Fold();
            RunRealTimeUntil(() => table.defaultWinner != null, 10f);
            Assert.NotEqual(table.userSeat, table.defaultWinner.seatNumber);
            Assert.False(table.isUserInHand);
        }

        [Fact]
        public void CallingDownReachesTheShowdownAndTheWinnersStacks()
        {
            SitAndWaitForTurn();
            long handNumber = table.handNumber;
            RunRealTimeUntil(() =>
            {
                if (table.isUserSeatWithAction && !table.hasUserPerformedActionOnClient)
                {
                    feature.CallOrCheck();
                }
                return table.winnerList != null || table.defaultWinner != null;
            }, 30f);

            Assert.Equal(handNumber, table.handNumber);
            Assert.NotNull(table.winnerList);
            Assert.Equal(5, table.activeCommunityCardCount);
            StandIn.Room room = ServerRoom();
            foreach (PokerWinner winner in table.winnerList)
            {
                Assert.Equal(room.seats[winner.seatNumber].stack, winner.newTableStack);
                Assert.Equal(winner.newTableStack, table.GetPlayerBySeat(winner.seatNumber).tableStack);
            }
        }

        [Fact]
        public void TippingTheDealerPaysTheSmallBlindFromTheStack()
        {
            LogInToLobby();
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            long before = table.UserPlayer.tableStack;
            feature.TipTheDealer();
            RunRealTimeUntil(() => table.UserPlayer.tableStack != before, 2f);
            Assert.Equal(before - table.config.smallBlind, table.UserPlayer.tableStack);
            Assert.Equal(table.UserPlayer.tableStack, ServerSeat().stack);
        }
    }
}
