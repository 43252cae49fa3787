using Xunit;

namespace Tests.Lobby
{
    /// <summary>
    /// J23: the Uber card's link button opens the Uber login in a web view; once the account is
    /// linked on Uber's side, closing it shows the unlink button, which unlinks the account
    /// (Uber_Deauth); the card's Play takes a table.
    /// </summary>
    public class UberTests : LobbyTestBase
    {
        [Fact]
        public void LinkShowsUnlinkWhichUnlinksAndPlayTakesATable()
        {
            TapGuestLogin();
            WaitForText("Link Uber account");
            Tap("UberModeCard/Card/UberLink");
            WaitFor("UberWebViewPopup(Clone)/WebView");
            lock (global::GameServer.GameState.instance.sync)
            {
                guest.uberLinked = true;
            }
            Tap("UberWebViewPopup(Clone)/HeaderBar/Close");
            WaitForText("Unlink Uber account");

            Tap("UberModeCard/Card/UberLink");
            WaitForText("Link Uber account");
            Assert.False(guest.uberLinked);

            Tap("UberModeCard/Card/Play");
            WaitForTable();
        }
    }
}
