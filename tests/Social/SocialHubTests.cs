using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J39 from the start by taps: the lobby's Social Hub button lists the user's buddies with
    /// where they are, and follows a buddy who sits down at a table.
    /// </summary>
    public class SocialHubTests : SocialStartTestBase
    {
        [Fact]
        public void HubListsBuddiesWithWhereTheyAre()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            BecomeBuddies(bob);

            OpenSocialHub();
            WaitForFriendInHub(bob.name);
            OtherSitsAtTable(bob);
            WaitForText("Playing $50/$100");
            Assert.NotNull(Find("SocialHubFriendCell/JoinButton"));
        }
    }
}
