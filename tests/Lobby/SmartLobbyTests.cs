using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.UI.Screens;
using Xunit;

namespace Tests.Lobby
{
    public class SmartLobbyTests : LobbyTestBase
    {
        [Fact]
        public void LobbyShowsTheCardsWithStakes()
        {
            LogInToLobby();
            FillSmartLobbyScript lobby = WaitFor<FillSmartLobbyScript>();
            RunFramesUntil(() => lobby.loadedSmartLobbyCards != null && lobby.GetHoldemTableCard() != null);
            HoldemCard card = lobby.GetHoldemTableCard();
            RunFramesUntil(() => card.blindsLabel.text != null && card.blindsLabel.text.Length > 0);
            Assert.Equal("x", card.blindsLabel.text + "|" + card.playerCountLabel.text + "|" + card.gameSpeedLabel.text);
        }
    }
}
