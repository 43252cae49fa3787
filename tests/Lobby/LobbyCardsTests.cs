using Xunit;

namespace Tests.Lobby
{
    /// <summary>
    /// J19: the lobby shows the cards SmartLobby_Get names, each with its texts and stakes.
    /// </summary>
    public class LobbyCardsTests : LobbyTestBase
    {
        [Fact]
        public void LobbyShowsTheCardsWithTheirStakes()
        {
            TapGuestLogin();
            WaitForText("Texas Hold'em");
            WaitForText("$50/$100");
            WaitForText("Uber Mode");
            WaitForText("Jump Poker");
            WaitForText("$100/$200");
            WaitForText("Slots");
        }
    }
}
