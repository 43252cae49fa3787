using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.SmartLobby.UI;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J21: the Hold'em card's edit button opens the table selector; its Play saves the picked
    /// seats, speed and stakes for the player, joins such a table, and the card's Play Now then
    /// offers them. Stakes the player can't afford lead to the buy page instead.
    /// </summary>
    public class TableSelectorTests : LobbyTestBase
    {
        private HoldemTableSelectorPopup OpenSelector(HoldemCard card)
        {
            UICamera.Click(card.editButton.gameObject);
            HoldemTableSelectorPopup popup = WaitFor<HoldemTableSelectorPopup>();
            RunFramesUntil(() => popup.playerCountSelector.GetPlayerCount() != 0 && popup.tableStakesSlider.currentStakeInfo != null);
            return popup;
        }

        [Fact]
        public void PlayInTheSelectorSavesTheChoiceAndJoinsSuchATable()
        {
            HoldemCard card = ShowHoldemCard();
            HoldemTableSelectorPopup popup = OpenSelector(card);
            try
            {
                // The saved Play Now choice (9 seats, 50/100) is where the selector starts.
                Assert.Equal(9, popup.playerCountSelector.GetPlayerCount());
                Assert.Equal(100L, popup.tableStakesSlider.currentStakeInfo.bigBlind);

                // 5 seats, fast, the second stakes (100/200) of the five the table list offers.
                popup.playerCountSelector.countSlider.value = 0f;
                popup.gameSpeedSelector.speedSlider.value = GameSpeedSelector.FastSpeedSliderValue;
                popup.tableStakesSlider.value = 0.25f;
                Assert.Equal(100L.FormatLongForShortCurrency() + "/" + 200L.FormatLongForShortCurrency(), popup.stakesValue.text);
                UICamera.Click(popup.playButton.gameObject);

                RunFramesUntil(() => session.roomId != session.lobbyId);
                StandIn.Room room = StandIn.GameState.instance.GetRoom(session.roomId);
                Assert.Equal(200L, room.bigBlind);
                Assert.Equal(5, room.maxPlayers);
                Assert.Equal("Fast", room.speed);

                // Closing the popup makes the card reload its Play Now stakes: the saved ones.
                RunFramesUntil(() => card.blindsLabel.text == 100L.FormatLongForShortCurrency() + "/" + 200L.FormatLongForShortCurrency());
                Assert.Equal("5", card.playerCountLabel.text);
                Assert.Equal("tablelist.fast".ZLocalize(), card.gameSpeedLabel.text);
                Assert.Equal(5, LocalStorage.instance.GetIntForUser(TableSelectorConfig.PlayerCountKey, 0));
                Assert.Equal("Fast", LocalStorage.instance.GetStringForUser(TableSelectorConfig.GameSpeedKey, null));
            }
            finally
            {
                SmartLobbyCard.isStartingPlay = false;
            }
        }

        [Fact]
        public void StakesAboveThePlayersChipsLeadToTheBuyPage()
        {
            HoldemCard card = ShowHoldemCard();
            object buyPageRequest = null;
            Singleton<PokerRouter>.instance.AddDestination("BuyPage", (destination, data) => buyPageRequest = data);
            HoldemTableSelectorPopup popup = OpenSelector(card);

            // The top stakes' buy-in (400K) is above the new player's chips.
            popup.tableStakesSlider.value = 1f;
            UICamera.Click(popup.playButton.gameObject);

            RunFramesUntil(() => buyPageRequest != null);
            Assert.Equal("table_selector", ((CheckableDictionary)buyPageRequest).GetString("destinationRequestor", null));
            RunFramesUntil(() => popup == null);
            Assert.Equal(session.lobbyId, session.roomId);
            Assert.Equal(100L, LocalStorage.instance.GetLongForUser(TableSelectorConfig.BigBlindKey, 0));
        }
    }
}
