using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J19 and J20: the lobby loads its cards from SmartLobby_Get, the Hold'em card shows the Play
    /// Now stakes from the TABLELIST answer, and its play button joins such a table.
    /// </summary>
    public class SmartLobbyTests : LobbyTestBase
    {
        [Fact]
        public void LobbyShowsTheCardsWithStakes()
        {
            HoldemCard card = ShowHoldemCard();
            // A new guest's chips (the stand-in's starting chips) afford no table above the
            // configured max buy-in, so Play Now offers LobbyConfig's default stakes, and saves them.
            Assert.Equal(50L.FormatLongForShortCurrency() + "/" + 100L.FormatLongForShortCurrency(), card.blindsLabel.text);
            Assert.Equal("9", card.playerCountLabel.text);
            Assert.Equal("tablelist.normal".ZLocalize(), card.gameSpeedLabel.text);
            Assert.Equal(100L, LocalStorage.instance.GetLongForUser("holdem.BigBlind", 0));
        }

        [Fact]
        public void PlayNowJoinsATableWithTheCardsStakes()
        {
            HoldemCard card = ShowHoldemCard();
            try
            {
                UICamera.Click(card.playNowButton);
                RunFramesUntil(() => session.roomId != session.lobbyId);
                RunFramesUntil(() => ScreenManager.instance.GetLastRequestedScreen() == PokerRouter.TableScreenName);
                StandIn.Room room = StandIn.GameState.instance.GetRoom(session.roomId);
                Assert.Equal(100L, room.bigBlind);
                Assert.Equal(9, room.maxPlayers);
                Assert.Equal("Normal", room.speed);
            }
            finally
            {
                SmartLobbyCard.isStartingPlay = false;
            }
        }
    }
}
