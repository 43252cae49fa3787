using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J41 from the start by taps: the Social Hub's join button takes the user to the table where
    /// a buddy sits.
    /// </summary>
    public class LiveJoinTests : SocialStartTestBase
    {
        [Fact]
        public void JoinButtonTakesTheUserToTheBuddysTable()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            BecomeBuddies(bob);
            OpenSocialHub();
            WaitForFriendInHub(bob.name);
            StandIn.Room room = OtherSitsAtTable(bob);

            Tap("SocialHubFriendCell/JoinButton");
            WaitForScreen("HoldemScreen");
            Assert.True(EngineHost.RunUntil(() => me.roomId == room.id, 10f), "the user did not join the buddy's table");
        }
    }
}
