using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J64 and J68 by taps: the Sit &amp; Go card's selector seats the guest at a sit and go of the
    /// chosen buy-in; the Sit &amp; Go ends when one seat holds all the chips, the table shows the
    /// placement outro, and its Play again seats the guest at the next one.
    /// </summary>
    public class SitNGoTests : TournamentsTestBase
    {
        [Fact]
        public void SelectorSeatsTheGuestAtASitNGoOfTheChosenBuyIn()
        {
            TapGuestLogin();
            WaitForText("$1K + $100 fee");
            Tap("SitngoCard/Edit");
            WaitForText("Chips: $20,000");
            Tap("SitNGoTableSelectorPopup(Clone)/Play");

            WaitForScreen("HoldemScreen");
            Assert.True(EngineHost.RunUntil(() => IsSeatedAt("sitngo"), 10f), "the guest was not seated at a sit and go");
            Assert.Equal(StandIn.GameState.StartingChips - 1000, Guest.chips);
        }

        [Fact]
        public void SitNGoEndsWithThePlacementOutroAndPlayAgainSeatsTheGuestAgain()
        {
            // One blind's worth each: the first hand is all-in for both seats.
            StandIn.GameState.instance.tournamentStack = 10;
            TapGuestLogin();
            WaitForText("fee");
            Tap("SitngoCard/Play");

            WaitInRealTime(() => Labels().Contains("Tournament over"), 40f, "no tournament outro");
            Assert.Contains(Labels(), l => l == "You won the tournament and 2K!" || l == "You finished 2nd.");
            Assert.False(IsSeatedAt("sitngo"));
            Tap("PlayAgain");
            WaitInRealTime(() => IsSeatedAt("sitngo"), 10f, "play again did not seat the guest at a sit and go");
        }
    }
}
