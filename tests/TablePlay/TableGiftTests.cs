using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker;
using Wellezo.Poker.Features.TableGifts;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J33: the table's gift button loads the gift catalogue (AJAX), the gift shop's prices and
    /// the player's trophies (SmartFox); a gift bought at the table shows on the receiver's seat.
    /// </summary>
    public class TableGiftTests : TablePlayTestBase
    {
        [Fact]
        public void GiftButtonLoadsShopAndTrophiesAndABoughtGiftReachesTheSeat()
        {
            LogInToLobby();
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            StandIn.Player me = StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid);
            me.ownedGifts.Add(201);
            me.ownedGifts.Add(101);
            StandIn.Room room = StandIn.GameState.instance.rooms[session.roomId];
            int houseSeat = room.seats.First(s => s.isHouse).number;

            GameObject entry = new GameObject("TableGifts");
            entry.AddComponent<BoxCollider>();
            TableGiftsButton button = entry.AddComponent<TableGiftsButton>();
            button.SetSeatNumber(houseSeat);
            Assert.True(UICamera.Click(entry));
            TableGiftFeature gifts = null;
            RunRealTimeUntil(() => (gifts = CasinoApp.instance.features.GetCached<TableGiftFeature>(TableGiftFeature.Name)) != null);

            // The shop sells the drinks at the server's prices; of the gifts owned only the cup is a trophy.
            Assert.Equal(new[] { 101, 102 }, gifts.GetAllActiveTableGifts().Select(g => g.id).OrderBy(id => id));
            Assert.Equal(500, gifts.GetGiftInfoForId(102).price);
            Assert.Equal(new[] { 201 }, gifts.OwnedTrophies().Select(g => g.id));

            me.chips = 1000;
            Assert.True(room.game.BuyGift(table.userSeat, houseSeat, 102));
            RunRealTimeUntil(() => table.GetPlayerBySeat(houseSeat).giftId == 102);
            Assert.Equal(500, me.chips);
            Object.Destroy(entry);
        }
    }
}
