using UnityEngine;
using System.Linq;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J48 and J49 from the start by taps: a gift another player sent is collected in the inbox,
    /// and gifts go out to the user's buddies from the lobby's send button.
    /// </summary>
    public class ChipGiftTests : SocialStartTestBase
    {
        [Fact]
        public void GiftInTheInboxIsCollected()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            Ep("ZMC_SEND", "to_id_list=" + System.Uri.EscapeDataString("[\"" + me.zid + "\"]"), bob);
            long chipsBefore = me.chips;

            Tap("InboxButton");
            Tap("ChipGiftsReceivedCell/AcceptButton");
            Assert.True(EngineHost.RunUntil(() => me.chips == chipsBefore + StandIn.Web.EpService.ChipGiftAmount && me.giftsReceived.Count == 0, 10f),
                "the gift was not collected");
            WaitForText("Gift collected");
        }

        [Fact]
        public void GiftsGoOutToBuddies()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            BecomeBuddies(bob);

            Tap("SendChipGiftsButton");
            WaitFor("UserListCell/Selected");
            Tap("SendChipGiftsPopup(Clone)/SendButton");
            Assert.True(EngineHost.RunUntil(() => bob.account.giftsReceived.Any(g => g.fromZid == me.zid), 10f), "no gift reached the buddy");
        }
    }
}
