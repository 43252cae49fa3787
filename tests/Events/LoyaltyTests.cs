using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Unity.Loyalty.VipHub;
using Xunit;

namespace Tests.Events
{
    /// <summary>
    /// J58: the loyalty feature as the VIP hub, its tabs and the lobby's points floater use it.
    /// </summary>
    public class LoyaltyTests : EventsTestBase
    {
        [Fact]
        public void FeatureLoadsTiersBenefitsAndFaqFromTheServer()
        {
            LogInToLobby();
            player.loyaltyPoints = 1500;
            EnableFeatures(LoyaltyFeature.Name);

            LoyaltyFeature loyalty = RequestFeature<LoyaltyFeature>();

            Assert.NotNull(loyalty);
            Assert.Equal(1500, loyalty.GetCurrentLoyaltyPoints());
            Assert.Equal("Silver", loyalty.GetCurrentLoyaltyTier().tierName);
            Assert.Equal(4, loyalty.GetTiers().Count);
            Assert.Equal(2, loyalty.GetFaqs().Count);
            Assert.True(loyalty.IsBenefitSupported(LoyaltyFeature.SupportedBenefitsName.vipSupport));
            Assert.True(loyalty.GetCurrentTierBenefits().IsBenefitEnabledForTier("chipPurchase"));
            Assert.False(loyalty.IsUserInLastTier());
        }
    
        /// <summary>
        /// The lobby's loyalty button shows its symbol once the feature loads; a press opens the
        /// VIP hub, whose status tab names the current and next tier, whose benefits tab lays
        /// out every tier, and whose close button dismisses it.
        /// </summary>
        [Fact]
        public void LobbyButtonOpensTheHubWithTierStatusAndBenefits()
        {
            LogInToLobby();
            player.loyaltyPoints = 1500;
            EnableFeatures(LoyaltyFeature.Name);
            OpenLobbyPopupContext();

            GameObject button = new GameObject("LoyaltyButton");
            button.AddComponent<BoxCollider>();
            GameObject symbol = new GameObject("Symbol");
            symbol.transform.parent = button.transform;
            LoyaltyLobby lobbyButton = button.AddComponent<LoyaltyLobby>();
            typeof(LoyaltyLobby).GetField("loyaltySymbol", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(lobbyButton, symbol);
            RunFramesUntil(() => symbol.activeSelf);

            Assert.True(UICamera.Click(button));
            LoyaltyHubPopup hub = null;
            RunFramesUntil(() => (hub = Object.FindObjectOfType<LoyaltyHubPopup>()) != null
                && Label(hub, "StatusTab/CurrentTier").text.Length > 0 && Label(hub, "BenefitsTab/Tier3/Name").text.Length > 0);

            Assert.Equal("lobby_button", hub.source);
            Assert.Contains("SILVER", Label(hub, "StatusTab/CurrentTier").text);
            Assert.Contains("GOLD", Label(hub, "StatusTab/NextTierInfo/NextTierName").text);
            Assert.Contains("5,000", Label(hub, "StatusTab/NextTierInfo/NextTierPoints").text);
            Assert.Equal("1 point per 10 hands", Label(hub, "StatusTab/AccumulationCells/Cell1/Name").text);
            Assert.Equal("Platinum", Label(hub, "BenefitsTab/Tier3/Name").text);
            Assert.True(hub.transform.Find("BenefitsTab/Tier1/GemHighlight").gameObject.activeSelf);
            Assert.False(hub.transform.Find("BenefitsTab/Tier2/GemHighlight").gameObject.activeSelf);
            // One tier and an eighth of the next, past the badge offset.
            Assert.InRange(hub.transform.Find("BenefitsTab/ProgressBar").GetComponent<UISlider>().value, 0.3f, 0.36f);

            Assert.True(UICamera.Click(hub.transform.Find("CloseButton").gameObject));
            RunFramesUntil(() => hub == null);
        }

        private static UILabel Label(Component root, string path)
        {
            return root.transform.Find(path).GetComponent<UILabel>();
        }
    }
}
