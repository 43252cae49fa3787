using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J47 from the start by taps: the referrals popup shows the user's code, and another player's
    /// code redeemed on its redeem tab brings chips.
    /// </summary>
    public class ReferralTests : SocialStartTestBase
    {
        [Fact]
        public void FriendsCodeRedeemedBringsChips()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            long chipsBefore = me.chips;

            TapUntil("ReferralsButton", "FriendReferralPopup(Clone)");
            WaitForText("R" + me.uidText);
            Tap("RedeemTabButton");
            Type("RedeemTab/CodeInput", "R" + bob.uid);
            Tap("RedeemTab/RedeemButton");
            Assert.True(EngineHost.RunUntil(() => me.chips == chipsBefore + 10000, 10f), "the code was not redeemed");
            WaitForText("$10,000");
        }
    }
}
