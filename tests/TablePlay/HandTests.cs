using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J27 and J29 by taps against the stand-in's house player, who checks and calls: the action
    /// bar's raise, check and fold reach the server on the player's turn, and the table shows the
    /// cards, the pot and the winner.
    /// </summary>
    public class HandTests : TableStartTestBase
    {
        [Fact]
        public void ActionBarRaisesChecksAndFoldsOnThePlayersTurn()
        {
            PlayNow();
            global::GameServer.Seat house = Table.seats[1];

            // The player posts the small blind and acts first.
            ActOnTurn("Call $50 or raise", "RaiseButton");
            Tap("ConfirmRaiseButton");
            RunUntil(() => GuestSeat.stack == 20000 - 200, 5f, "the raise to $200");

            // The house calls and checks the flop; the player checks, then folds on the turn.
            ActOnTurn("Check or bet", "CallButton");
            ActOnTurn("Check or bet", "FoldButton");
            RunUntil(() => house.stack == 10000 + 200, 5f, "the house winning the pot");
            Assert.Equal(20000 - 200, GuestSeat.stack);
        }

        [Fact]
        public void TableShowsTheCardsThePotAndTheWinner()
        {
            PlayNow();
            // The house's seat and the player's own show their pictures (from the image folder), not the blank default.
            UITexture seatPicture = WaitFor("Seat1/PlayerChiclet/Inner/Picture").GetComponent<UITexture>();
            RunUntil(() => seatPicture.mainTexture != null && seatPicture.mainTexture.name != "BlankTexture", 10f, "the house's picture");
            UITexture ownPicture = WaitFor("Seat0/MainPlayerChiclet/Inner/Picture").GetComponent<UITexture>();
            RunUntil(() => ownPicture.mainTexture != null && ownPicture.mainTexture.name != "BlankTexture", 10f, "the player's own picture");
            StackNextDeck("As", "Ah", "7c", "2d", "Ad", "Kd", "9s", "4c", "3h");

            ActOnTurn("Call $50 or raise", "CallButton");
            ActOnTurn("Check or bet", "CallButton");
            Assert.Equal("Ace CornerSpade", CardShown("Seat0/MainPlayerChiclet/HoleCards/Cards/LeftHoleCardAnchor"));
            Assert.Equal("Ace CornerHeart", CardShown("Seat0/MainPlayerChiclet/HoleCards/Cards/RightHoleCardAnchor"));
            Assert.Equal("Ace CornerDiamond", CardShown("CommunityCards/Flop1"));
            ActOnTurn("Check or bet", "CallButton");
            Assert.Equal("Four CornerClub", CardShown("CommunityCards/Turn"));
            WaitForLabel("Check or bet");
            Assert.Equal("$200", Find("Pot/Amount").GetComponent<UILabel>().text);
            Tap("CallButton");

            // Showdown: the house's cards turn over, and the player's three aces win the pot.
            WaitForLabel("Three of a kind");
            WaitForLabel("Winner");
            Assert.Equal("Seven CornerClub", CardShown("Seat1/PlayerChiclet/HoleCards/Cards/LeftHoleCardAnchor"));
            WaitForLabel("$20,100");
        }
    }
}
