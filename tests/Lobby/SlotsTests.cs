using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J24: the lobby's slots card leads to the machines of the casino zone; the machine picked
    /// joins its game, and a spin takes the bet off the chips and pays what the reels win, as the
    /// server has it and the machine's chip label shows.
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
        }
    }
}
