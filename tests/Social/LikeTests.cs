using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J42 from the start by taps: a buddy's profile likes them, then offers to unlike instead of
    /// liking twice, and unlikes them.
    /// </summary>
    public class LikeTests : SocialStartTestBase
    {
        [Fact]
        public void LikeGivesWayToUnlikeOnTheProfile()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            BecomeBuddies(bob);
            OpenSocialHub();
            OpenFriendProfile(bob.name);
            string liked = bob.account.snid + ":" + bob.uid;

            Tap("Other/Like");
            Assert.True(EngineHost.RunUntil(() => me.liked.Contains(liked), 10f), "the like was not sent");
            Assert.Null(Find("Other/Like"));

            Tap("Other/Unlike");
            Assert.True(EngineHost.RunUntil(() => !me.liked.Contains(liked), 10f), "the unlike was not sent");
            Assert.NotNull(Find("Other/Like"));
        }
    }
}
