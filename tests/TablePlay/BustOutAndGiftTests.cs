using Wellezo.Poker.Gifts;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J32 and J33 at the table: a player who loses all their chips is stood up and offered the
    /// bust-out sale and the buy page, and a player's gift spot opens the gift shop for that
    /// player and shows a gift bought for them.
    /// </summary>
    public class BustOutAndGiftTests : TableStartTestBase
    {
        [Fact]
        public void LosingAllInStandsThePlayerUp()
        {
            PlayNow();
            StackNextDeck("7c", "2d", "As", "Ah", "Ad", "Kd", "9s", "4c", "3h");
            WaitForLabel("Call $50 or raise");
            Tap("RaiseButton");
            Tap("AllInButton");
            Tap("ConfirmRaiseButton");

            // The house's aces win; at the clear the server stands the busted player up, and the
            // empty seats offer a seat again.
            RunUntil(() => GuestSeat == null, 20f, "the bust-out");
            Assert.Equal(0, Guest.chips);
            WaitFor("Seat0/SitButton");
            // With no chips left the table offers the bust-out sale, and through it the buy page.
            Tap("CustomizedSalePopup(Clone)/BuyPageButton");
            WaitFor("BuyPagePopup(Clone)");
        }

        [Fact]
        public void GiftSpotOpensTheGiftShopAndShowsAGiftReceived()
        {
            PlayNow();
            Tap("Seat1/PlayerChiclet/Gift/TableGift");
            WaitFor("Table_Gifting_Prefab(Clone)/Headers/OtherPlayerGiftsHeader");
            Assert.Null(Find("Table_Gifting_Prefab(Clone)/Headers/SelfGiftsHeader"));

            // The house buys the player a coffee; it shows on the player's seat.
            Assert.True(Table.game.BuyGift(1, 0, 101));
            RunUntil(() => Find("Seat0/MainPlayerChiclet/Gift/TableGift").GetComponent<BasicTableGift>().giftId == 101, 10f, "the gift on the player's seat");
            Assert.Contains(101, Guest.ownedGifts);
        }
    }
}
