using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.Auth;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// J11: the guest's tap on the login button logs the SmartFox session in; the player is in
    /// the server's lobby room and the user info (level, gold) reaches the client.
    /// </summary>
    public class GameServerLoginTests : LobbyTestBase
    {
        [Fact]
        public void GuestIsOnlineInTheLobbyRoom()
        {
            TapGuestLogin();
            Assert.Equal(StandIn.GameState.LobbyRoomId, guest.roomId);
            PokerUserData user = (PokerUserData)CasinoApp.instance.user.userData;
            Assert.True(EngineHost.RunUntil(() => user.gold == StandIn.GameState.StartingGold && user.level == 1, 10f), "no user info");
        }
    }
}
