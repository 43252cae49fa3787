using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J39 from the start by taps: the lobby's Social Hub button lists the user's buddies with
    /// where they are, and follows a buddy who sits down at a table; its Requests tab lists a
    /// request another player sent, which the user declines there (the decline is counted, J78).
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
            Assert.True(EngineHost.RunUntil(() => Find("SocialHubFriendCell/Picture")?.GetComponent<UITexture>().mainTexture != null, 10f), "the cell shows no picture");
            OtherSitsAtTable(bob);
            WaitForText("Playing $50/$100");
            Assert.NotNull(Find("SocialHubFriendCell/JoinButton"));

            OtherPlayer carol = LogInOtherGuest("carol");
            Ajax("FriendList_AddPokerBuddyRequest", new JsonObject { ["sn"] = me.snid, ["uid"] = me.uidText }, carol);
            Tap("SocialHubPopup(Clone)/CloseButton");
            OpenSocialHub();
            Tap("SocialHubPopup(Clone)/RequestsTab");
            WaitForText(carol.name);
            Tap("SocialHubRequestCell/IgnoreButton");
            Assert.True(EngineHost.RunUntil(() => me.pendingBuddyRequests.Count == 0, 10f), "the request was not declined");
            Assert.True(EngineHost.RunUntil(() => StatSent("counter", "social", "kingdom", "deny_request", "phylum", "requests", "class", "buddyRequests", "family", carol.zid, "genus", "click"), 20f),
                "the decline was not counted");
            Assert.DoesNotContain(carol.zid, me.buddies);
        }
    }
}
