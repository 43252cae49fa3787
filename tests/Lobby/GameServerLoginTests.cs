using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    public class GameServerLoginTests : LobbyTestBase
    {
        [Fact]
        public void GuestReachesTheLobby()
        {
            LogInToLobby();
            RunFramesUntil(() => userData.level == 1);
            Assert.Equal(StandIn.GameState.StartingGold, userData.gold);
            Assert.Equal(PokerRouter.LobbyScreenName, ScreenManager.instance.GetLastRequestedScreen());
        }
    }
}
