using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J24: the lobby's slots card leads to the machines of the casino zone; the machine picked
    /// joins its game, and a spin takes the bet off the chips and pays what the reels win, as the
    /// server has it and the machine's chip label shows; a bet above the chips the server has is
    /// refused with a message, and the label shows the server's chips again.
    /// </summary>
    public class SlotsTests : LobbyTestBase
    {
        [Fact]
        public void SpinTakesTheBetAndPaysTheWin()
        {
            TapGuestLogin();
            WaitForText("Spin the reels");
            Tap("CasinoSlotsCard/Play");
            WaitForScreen("SlotMachineSelectorScreen");
            Tap("Grid/SlotsHailCaesarSelectorCardPrefab(Clone)/Play");
            WaitForScreen("SlotMachineScreen");
            long bet = StandIn.Web.AjaxService.SlotsBets[0];
            WaitForText(string.Format("{0:c0}", StandIn.GameState.StartingChips));
            WaitForText(string.Format("{0:c0}", bet));

            Tap("Machine/Spin");
            long[] outcomes = { -bet, bet, 9 * bet };
            Assert.True(UnityEngine.EngineHost.RunUntil(() => guest.chips != StandIn.GameState.StartingChips, 10f), "the spin was not played");
            Assert.Contains(guest.chips - StandIn.GameState.StartingChips, outcomes);
            WaitForText(string.Format("{0:c0}", guest.chips));

            // The chips are spent elsewhere (another device): the server refuses a bet above them,
            // the machine says so and shows the chips the server has.
            guest.chips = 200;
            Tap("Machine/BetUp");
            WaitForText(string.Format("{0:c0}", StandIn.Web.AjaxService.SlotsBets[1]));
            // The machine takes the next spin once the last one has paid out.
            System.Diagnostics.Stopwatch paidOut = System.Diagnostics.Stopwatch.StartNew();
            WaitInRealTime(() => paidOut.Elapsed.TotalSeconds > 3, 5f, "the last spin's payout");
            Tap("Machine/Spin");
            WaitInRealTime(() => Find("Slots_HailCaesar_OneButtonPopup(Clone)/Body") != null, 5f, "no refusal shown");
            WaitForText("Not enough chips for this bet.");
            Assert.Equal("Spin refused", Find("Slots_HailCaesar_OneButtonPopup(Clone)/Title").GetComponent<UILabel>().text);
            Tap("Slots_HailCaesar_OneButtonPopup(Clone)/Button");
            WaitGone("Slots_HailCaesar_OneButtonPopup(Clone)");
            Tap("Machine/Exit");
            WaitForScreen("SlotMachineSelectorScreen");
            Tap("Grid/SlotsHailCaesarSelectorCardPrefab(Clone)/Play");
            WaitForScreen("SlotMachineScreen");
            Assert.True(EngineHost.RunUntil(() => Find("Machine/Chips").GetComponent<UILabel>().text == string.Format("{0:c0}", 200), 5f), "the machine does not show the server's chips");
        }
    }
}
