using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J43 from the start by taps: the lobby's picture opens the user's own profile with their
    /// level, xp and chips, without the controls meant for other players; at the table, another
    /// player's seat opens their profile, where the user asks them to be buddies (J40).
    /// </summary>
    public class ProfileTests : SocialStartTestBase
    {
        [Fact]
        public void LobbyPictureOpensTheOwnProfileAndASeatAnotherPlayers()
        {
            TapGuestLogin();
            me.level = 3;

            Tap("LobbyProfilePic");
            WaitForText(me.firstName);
            Assert.Equal("3", Find("ProfilePopup(Clone)/Level").GetComponent<UILabel>().text);
            Assert.Equal("$20K", Find("ProfilePopup(Clone)/Bankroll").GetComponent<UILabel>().text);
            Assert.NotNull(Find("ProfilePopup(Clone)/Self/Avatar"));
            Assert.Null(Find("ProfilePopup(Clone)/Other"));
            Assert.True(EngineHost.RunUntil(() => Find("ProfilePopup(Clone)/Picture")?.GetComponent<UITexture>().mainTexture != null, 10f), "the profile shows no picture");

            Tap("ProfilePopup(Clone)/CloseButton");
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            WaitForScreen("HoldemScreen");
            StandIn.Room table = StandIn.GameState.instance.rooms[me.roomId];
            TapUntil("PlayerChiclet/Inner", "SideProfilePopup(Clone)/Other");
            StandIn.Seat house = System.Array.Find(table.seats, s => s.isHouse);
            Assert.Equal(house.name, Find("SideProfilePopup(Clone)/Name").GetComponent<UILabel>().text);
            Assert.True(EngineHost.RunUntil(() => Find("SideProfilePopup(Clone)/Picture")?.GetComponent<UITexture>().mainTexture != null, 10f), "the side profile shows no picture");
            Tap("SideProfilePopup(Clone)/Other/AddBuddy");
            Assert.True(EngineHost.RunUntil(() => StandIn.GameState.instance.FindPlayer(house.zid).pendingBuddyRequests.Contains(me.zid), 10f), "no buddy request reached the other player");
        }
    }
}
