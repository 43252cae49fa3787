using System;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J47 from the start by taps: the referrals popup shows the user's code, says when Copy has
    /// copied it and opens an e-mail holding its link once; another player's
    /// code redeemed on its redeem tab brings chips; once that player has redeemed the user's code
    /// too, the button of the next start shows who joined, whose chips the user claims before the
    /// referrals popup opens.
    /// </summary>
    public class ReferralTests : SocialStartTestBase
    {
        [Fact]
        public void FriendsCodeRedeemedBringsChipsAndTheirRedeemOfMineIsClaimed()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            long chipsBefore = me.chips;

            TapUntil("ReferralsButton", "FriendReferralPopup(Clone)");
            WaitForText("R" + me.uidText);
            Tap("CopyButton");
            WaitForText("Copied!");
            Tap("EmailButton");
            Assert.Equal(2, Assert.Single(openedUrls, u => u.StartsWith("mailto:")).Split(Uri.EscapeDataString(server.baseUrl + "/r/R" + me.uidText)).Length);
            Assert.Null(Find("MoreInfo"));
            Tap("MoreInfoButton");
            WaitForText("A code can be redeemed once, by a player other than its owner.");
            Tap("MoreInfo/CloseButton");
            Assert.Null(Find("MoreInfo"));
            Tap("RedeemTabButton");
            Type("RedeemTab/CodeInput", "R" + bob.uid);
            Tap("RedeemTab/RedeemButton");
            Assert.True(EngineHost.RunUntil(() => me.chips == chipsBefore + 10000, 10f), "the code was not redeemed");
            WaitForText("$10,000");

            Ajax("Referrals_ClaimCode", new JsonObject { ["code"] = "R" + me.uidText }, bob);
            RestartToLobby();
            TapUntil("ReferralsButton", "ReferralsClaimersPopup(Clone)");
            WaitForText(bob.account.fullName);
            Assert.Equal(chipsBefore + 20000, me.chips);
            Tap("ReferralsClaimersPopup(Clone)/ClaimButton");
            WaitFor("FriendReferralPopup(Clone)");
        }
    }
}
