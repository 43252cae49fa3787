using UnityEngine;
using Wellezo.Poker.UI.Referrals;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J47: the referrals button opens the referrals popup with the player's code; a friend's
    /// code redeemed on the redeem tab pays chips, an unknown one is refused.
    /// </summary>
    public class ReferralsTests : SocialTestBase
    {
        [Fact]
        public void PopupShowsTheCodeAndRedeemsAFriendsCode()
        {
            EnterLobbyScreen();
            OpenLobbyPopupContext();
            StandIn.Player bob = NewAccount("Bob");
            long chips = myAccount.chips;

            ReferralsButton button = new GameObject("ReferralsButton").AddComponent<ReferralsButton>();
            RunFramesUntil(() => Wellezo.Casino.CasinoApp.instance.features.GetCached<Wellezo.Poker.Features.Referrals.ReferralsFeature>() != null);
            button.OpenReferralsPopup();
            ReferralsPopup popup = null;
            RunFramesUntil(() => (popup = Object.FindObjectOfType<ReferralsPopup>()) != null && Label(popup, "ReferTab/Code") != string.Empty);
            Assert.Equal("R" + myAccount.uidText, Label(popup, "ReferTab/Code"));

            Assert.True(UICamera.Click(popup.transform.Find("TabHeader/RedeemTabButton").gameObject));
            UIInput input = popup.transform.Find("RedeemTab/CodeInput").GetComponent<UIInput>();

            input.value = "R999999999";
            popup.UpdateCodeLabelOnUpdate();
            Assert.True(UICamera.Click(popup.transform.Find("RedeemTab/RedeemButton").gameObject));
            RunFramesUntil(() => Label(popup, "RedeemTab/Fail") != string.Empty);
            Assert.Equal(chips, myAccount.chips);

            input.value = "R" + bob.uidText;
            popup.UpdateCodeLabelOnUpdate();
            Assert.True(UICamera.Click(popup.transform.Find("RedeemTab/RedeemButton").gameObject));
            RunFramesUntil(() => popup.transform.Find("RedeemTab/ClaimSuccess").gameObject.activeSelf);
            Assert.Equal(chips + 10000, myAccount.chips);
            Assert.Equal(string.Empty, Label(popup, "RedeemTab/Fail"));
        }

        private static string Label(ReferralsPopup popup, string path)
        {
            return popup.transform.Find(path).GetComponent<UILabel>().text;
        }
    }
}
