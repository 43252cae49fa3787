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
    

        private static UILabel Label(Component root, string path)
        {
            return root.transform.Find(path).GetComponent<UILabel>();
        }
    }
}
