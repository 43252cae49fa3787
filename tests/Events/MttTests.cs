using UnityEngine;
using Xunit;

namespace Tests.Events
{
    /// <summary>
    /// J66 by taps: the tournament card counts down to the next multi-table tournament and its
    /// info popup shows the event and its rules; Join seats the guest at a table of the
    /// tournament, whose panel shows the blinds, the guest's rank and the stacks.
    /// </summary>
    public class MttTests : TournamentsTestBase
    {
        [Fact]
        public void CardsInfoShowsTheEventAndJoinSeatsTheGuestAtTheTournament()
        {
            TapGuestLogin();
            WaitForText("Starts in");
            Tap("MttCard/Info");
            WaitForText("Half-Hourly Freeroll");
            Tap("MttInfoPopup(Clone)/Event/Legal");
            WaitForText("Blinds rise every 5 hands");
            Tap("MttInfoPopup(Clone)/Close");
            Assert.True(EngineHost.RunUntil(() => Find("MttInfoPopup(Clone)") == null, 5f), "the info popup stayed");

            Tap("MttCard/Play");
            WaitForScreen("HoldemScreen");
            Assert.True(EngineHost.RunUntil(() => IsSeatedAt("mtt"), 10f), "the guest was not seated at the tournament");
            WaitForText("1/2");
            Assert.Contains("$100/$200", Labels());
            Assert.Equal("$1,500", Find("MttPanel/MttChips/Leader").GetComponent<UILabel>().text);
        }

        /// <summary>
        /// J30 at a tournament table: the table tells of the blinds in play once the guest sits, the
        /// banner goes after its time, and the next one tells of the blinds as they rise, when the
        /// tournament panel's next blinds (J66) move on to the level after.
        /// </summary>
        [Fact]
        public void TheTableTellsOfTheBlindsInPlay()
        {
            TapGuestLogin();
            WaitForText("Starts in");
            Tap("MttCard/Play");
            WaitForScreen("HoldemScreen");
            WaitInRealTime(() => Labels().Contains("Blinds are now $50/$100"), 20f, "the table did not tell of the blinds");
            WaitInRealTime(() => !Labels().Contains("Blinds are now $50/$100"), 10f, "the blinds banner stayed");

            // The guest folds each hand until the blinds rise; the table tells of the new ones.
            while (!Labels().Contains("Blinds are now $100/$200"))
            {
                WaitInRealTime(() => Labels().Exists(l => l.Contains("or raise") || l == "Check or bet" || l == "Blinds are now $100/$200"), 30f, "no turn or new blinds");
                if (Find("FoldButton") != null && !Labels().Contains("Blinds are now $100/$200"))
                {
                    Tap("FoldButton");
                    WaitInRealTime(() => !Labels().Exists(l => l.Contains("or raise") || l == "Check or bet"), 10f, "the turn stayed");
                }
            }

            // J66: the tournament panel's next blinds move on with them.
            WaitInRealTime(() => Find("MttPanel/MttBlinds/Next").GetComponent<UILabel>().text == "$200/$400", 10f, "the next blinds stayed");
        }
    }
}
