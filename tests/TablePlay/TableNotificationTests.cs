using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.Table;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J30: the server's blinds change (bC) reaches the table, and in a running tournament the
    /// table's blinds notification shows the new blinds on a banner.
    /// </summary>
    public class TableNotificationTests : TablePlayTestBase
    {
        [Fact]
        public void BlindsChangeUpdatesTheTableAndBannersOnlyInARunningTournament()
        {
            LogInToLobby();
            PlayNow();
            // Seated once the table's scene has loaded, which replaces the objects before it.
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            GameObject notification = new GameObject("BlindsChangeNotification");
            notification.AddComponent<BlindsChangeNotification>();
            StandIn.Room room = StandIn.GameState.instance.rooms[session.roomId];
            long bigBlind = table.config.bigBlind;

            // Outside a tournament the blinds change without a banner.
            room.game.RaiseBlinds(bigBlind * 2);
            RunRealTimeUntil(() => table.config.bigBlind == bigBlind * 2);
            Assert.Equal(bigBlind, table.config.smallBlind);
            for (int i = 0; i < 3; i++)
            {
                EngineHost.RunFrame(1f / 30f);
            }
            Assert.Null(Object.FindObjectOfType<BannerPopup>());

            // The model's started state, which a multi-table tournament's state update sets.
            table.SetTournamentState(PokerTableModel.TournamentState.Started);
            room.game.RaiseBlinds(bigBlind * 4);
            BannerPopup banner = null;
            RunRealTimeUntil(() => (banner = Object.FindObjectOfType<BannerPopup>()) != null && !string.IsNullOrEmpty(banner.bodyLabel.text));
            string expected = "Blinds are now " + StringFormatUtility.FormatLongForShortCurrency(bigBlind * 2)
                + "/" + StringFormatUtility.FormatLongForShortCurrency(bigBlind * 4);
            Assert.Equal(expected, banner.bodyLabel.text);
            Object.Destroy(notification);
        }
    }
}
