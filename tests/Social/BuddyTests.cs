using System.Text.Json.Nodes;
using UnityEngine;
using Wellezo.Casino;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J40 from the start by taps: another player's buddy request is accepted on its banner, and
    /// the buddy is removed again from their profile, reached through the Social Hub; their next
    /// request is accepted in the Social Hub's Requests tab, which counts the accept (J78).
    /// </summary>
    public class BuddyTests : SocialStartTestBase
    {
        [Fact]
        public void RequestAcceptedOnTheBannerMakesBuddiesAndTheProfileRemovesThem()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");

            BecomeBuddies(bob);
            Assert.Contains(me.zid, bob.account.buddies);
            Assert.True(EngineHost.RunUntil(() => bob.heard.Contains("newBuddy"), 10f), "the other player was not told");

            OpenSocialHub();
            OpenFriendProfile(bob.name);
            Tap("Other/RemoveBuddy");
            Assert.True(EngineHost.RunUntil(() => !me.buddies.Contains(bob.zid), 10f), "the buddy was not removed");

            Ajax("FriendList_AddPokerBuddyRequest", new JsonObject { ["sn"] = me.snid, ["uid"] = me.uidText }, bob);
            Tap("ProfilePopup(Clone)/CloseButton");
            OpenSocialHub();
            Tap("SocialHubPopup(Clone)/RequestsTab");
            WaitForText(bob.name);
            Tap("SocialHubRequestCell/AcceptButton");
            Assert.True(EngineHost.RunUntil(() => me.buddies.Contains(bob.zid), 10f), "the request was not accepted");
            Assert.True(EngineHost.RunUntil(() => StatSent("counter", "social", "kingdom", "accept_request", "phylum", "requests", "class", "buddyRequests", "family", bob.zid, "genus", "click"), 20f),
                "the accept was not counted");
        }
    }
}
