using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J41 from the start by taps: the Social Hub's join button takes the user to the table where
    /// a buddy sits, and tells the user when its buy-in is more than the user's chips.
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
            // The buddy, who has the chips for it, sits at a $1K/$2K table, whose buy-in ($40K) is
            // more than the user's.
            lock (StandIn.GameState.instance.sync)
            {
                bob.account.chips = 100000;
            }
            StandIn.Room room = OtherSitsAtTable(bob, 1000, 2000);
            WaitForText("Playing $1K/$2K");

            Tap("SocialHubFriendCell/JoinButton");
            WaitForScreen("HoldemScreen");
            Assert.True(EngineHost.RunUntil(() => me.roomId == room.id, 10f), "the user did not join the buddy's table");
            // The banner shows once the hub, still open over the table, is closed.
            Tap("SocialHubPopup(Clone)/CloseButton");
            WaitFor("InsufficientChipsLiveJoinPopup(Clone)/Body");
        }
    }
}
