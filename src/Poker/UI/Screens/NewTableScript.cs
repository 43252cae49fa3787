using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// The back menu's New Table entry: another table with the current table's seats, stakes and
    /// speed, bought into as the table selector does (at the maximum unless the player turned
    /// that off). Offered at Normal tables only, as the table selector entry is.
    /// </summary>
    public class NewTableScript : BaseBackMenuScript
    {
        public override bool isValid()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");
            return tableFeature.table != null && tableFeature.table.config.tableServerType == ServerInformation.ServerType.Normal;
        }

        public override void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.NAME);
                PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
                if (tableFeature == null || tableFeature.table == null || session == null)
                {
                    Log.instance.Error("NewTableScript: no table or poker session to find a new table from");
                }
                else
                {
                    // SitAtTableOnStart reports the new table's sit (or stand) for this entry.
                    PokerUserData userData = PokerApp.instance.GetUserData();
                    if (userData != null)
                    {
                        userData.didUseBackMenuNewTableButton = true;
                    }
                    TableConfiguration config = tableFeature.table.config;
                    string speed = TableSelectorConfig.GetGameSpeedForTurnTimeout(config.timeLimitPerTurn).ToString();
                    if (LocalStorage.instance.GetBoolForUser(TableSelectorConfig.BuyInForMaxKey, true))
                    {
                        session.JoinRoomAndBuyInAtMax(config.numberOfSeats, config.smallBlind, config.bigBlind, speed, tableFeature.table.subGameConfig);
                    }
                    else
                    {
                        session.JoinRoom(config.numberOfSeats, config.smallBlind, config.bigBlind, speed, tableFeature.table.subGameConfig);
                    }
                }
            }

            base.OnPress(isDown);
        }
    }
}
