using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;
using Wellezo.Poker.UI.Screens;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J28 at a sit-and-go: a seated player's return to the lobby asks first; "no" keeps the
    /// player at the table, "yes" goes back to the lobby.
    /// </summary>
    public class TournamentLeaveTests : TablePlayTestBase
    {
        private static TwoButtonPopup PressReturnToLobby(GameObject entry)
        {
            Assert.True(UICamera.Click(entry));
            TwoButtonPopup popup = null;
            RunRealTimeUntil(() => (popup = Object.FindObjectOfType<TwoButtonPopup>()) != null);
            return popup;
        }

        [Fact]
        public void ReturnToLobbyFromASitAndGoAsksFirst()
        {
            LogInToLobby();
            session.JoinSitNGoTournament(9, 50, 100, "normal", 2000);
            RunRealTimeUntil(() =>
            {
                feature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                return feature != null && feature.table != null && feature.table.isUserSeated
                    && feature.table.config.gameType == TableConfiguration.GameType.Tournament;
            }, 20f);
            PokerSession tableSession = (PokerSession)SmartfoxConnectionManager.instance.activeSession;
            int tableRoom = tableSession.roomId;

            GameObject entry = new GameObject("ReturnToLobby");
            entry.AddComponent<BoxCollider>();
            entry.AddComponent<RTLScript>();

            Assert.True(UICamera.Click(PressReturnToLobby(entry).rightButton));
            RunRealTimeUntil(() => Object.FindObjectOfType<TwoButtonPopup>() == null);
            Assert.Equal(tableRoom, tableSession.roomId);

            Assert.True(UICamera.Click(PressReturnToLobby(entry).leftButton));
            RunRealTimeUntil(() => tableSession.roomId == tableSession.lobbyId, 20f);
        }
    }
}
