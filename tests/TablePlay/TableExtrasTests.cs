using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J30 and J31 at the table: the greeting and the XP floater a hand earns, and a tap on the
    /// dealer tips the small blind from the player's stack.
    /// </summary>
    public class TableExtrasTests : TableStartTestBase
    {
        [Fact]
        public void GreetingAndXpFloaterShowAroundAHand()
        {
            PlayNow();
            WaitForLabel("You will be dealt in at the next hand");
            ActOnTurn("Call $50 or raise", "FoldButton");
            WaitForLabel("+10 XP");
            Assert.Equal(10, Guest.xp);
        }

        [Fact]
        public void TappingTheDealerTipsTheSmallBlind()
        {
            PlayNow();
            long stack = GuestSeat.stack;
            WaitFor("Seat0/MainPlayerChiclet/Tip");
            Tap("Dealer");
            // The tip shows on the player's seat as it flies to the dealer.
            RunUntil(() => Find("Seat0/MainPlayerChiclet/Tip/Amount") != null && Find("Seat0/MainPlayerChiclet/Tip/Amount").GetComponent<UILabel>().text == "50", 5f, "the tip on the seat");
            RunUntil(() => GuestSeat.stack == stack - Table.smallBlind, 5f, "the tip");
        }
    }
}
