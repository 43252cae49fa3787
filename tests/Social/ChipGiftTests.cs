using UnityEngine;
using System.Linq;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J48 and J49 from the start by taps: a gift another player sent is collected in the inbox
    /// (the table selector then shows the server's chips: the gift counts once),
    /// the next ones all at once by Accept All, and gifts go out to the user's buddies from the
    /// lobby's send button.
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
            Tap("ChipGiftsReceived(Clone)/CloseButton");
            Assert.True(EngineHost.RunUntil(() => Find("ChipGiftsReceived(Clone)") == null, 10f), "the inbox stayed");
            // The chips shown are the server's: the gift is counted once.
            ShowsTheServersChips();

            Ep("ZMC_SEND", "to_id_list=" + System.Uri.EscapeDataString("[\"" + me.zid + "\"]"), LogInOtherGuest("carol"));
            Ep("ZMC_SEND", "to_id_list=" + System.Uri.EscapeDataString("[\"" + me.zid + "\"]"), LogInOtherGuest("dave"));
            chipsBefore = me.chips;
            Tap("InboxButton");
            WaitFor("ChipGiftsReceivedCell/AcceptButton");
            Tap("ChipGiftsReceived(Clone)/AcceptAllButton");
            Assert.True(EngineHost.RunUntil(() => me.chips == chipsBefore + 2 * StandIn.Web.EpService.ChipGiftAmount && me.giftsReceived.Count == 0, 10f),
                "Accept All did not collect the gifts");
            Assert.True(EngineHost.RunUntil(() => Labels().FindAll(l => l == "Gift collected").Count == 2, 10f), "the inbox did not show the gifts collected");
            Tap("ChipGiftsReceived(Clone)/CloseButton");
            Assert.True(EngineHost.RunUntil(() => Find("ChipGiftsReceived(Clone)") == null, 10f), "the inbox stayed");
            ShowsTheServersChips();
        }

        /// <summary>The Hold'em table selector, opened from the lobby, shows the server's chips.</summary>
        private static void ShowsTheServersChips()
        {
            Tap("HoldemCard/Edit");
            WaitForText("Chips: $" + me.chips.ToString("N0"));
            Tap("HoldemTableSelectorPopup(Clone)/Close");
            Assert.True(EngineHost.RunUntil(() => Find("HoldemTableSelectorPopup(Clone)") == null, 10f), "the table selector stayed");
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
