using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Unity.Table;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J32: the player goes all in with a hand the stacked deck makes lose; at the clear the
    /// table's bust-out notification sends the player to the buy page (no sale is on offer), and
    /// the server stands the busted player up.
    /// </summary>
    public class BustOutTests : TablePlayTestBase
    {
        private static StandIn.Sfx.Card Card(int rank, int suit)
        {
            return new StandIn.Sfx.Card { rank = rank, suit = suit };
        }

        [Fact]
        public void LosingAllInOffersTheBuyPageAndStandsThePlayerUp()
        {
            LogInToLobby();
            PlayNow();
            // Seated once the table's scene has loaded, which replaces the objects before it.
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            GameObject notification = new GameObject("BustOutNotification");
            notification.AddComponent<BustOutNotification>();
            List<object> buyPageRequests = new List<object>();
            Singleton<PokerRouter>.instance.AddDestination("BuyPage", (destination, data) => buyPageRequests.Add(data));

            // The player's two cards lose to the house's aces on a board of kings.
            StandIn.Room room = StandIn.GameState.instance.rooms[session.roomId];
            int houseSeat = room.seats.First(s => s.isHouse).number;
            StandIn.Sfx.Card[] user = { Card(7, 0), Card(2, 1) };
            StandIn.Sfx.Card[] house = { Card(14, 2), Card(14, 3) };
            StandIn.Sfx.Card[] board = { Card(13, 2), Card(13, 1), Card(9, 3), Card(4, 0), Card(3, 2) };
            room.game.StackNextDeck((table.userSeat < houseSeat ? user.Concat(house) : house.Concat(user)).Concat(board).ToArray());

            RunRealTimeUntil(() => table.isUserSeatWithAction, 20f);
            feature.Raise(table.UserPlayer.tableStack + table.UserPlayer.currentBet);
            RunRealTimeUntil(() => buyPageRequests.Count == 1, 20f);

            Assert.Equal("bust_out", ((CheckableDictionary)buyPageRequests[0]).GetString("destinationRequestor"));
            RunRealTimeUntil(() => !table.isUserSeated);
            Assert.DoesNotContain(room.seats, s => s.zid == CasinoApp.instance.user.zid);
            Object.Destroy(notification);
        }
    }
}
