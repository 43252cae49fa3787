using Wellezo.Casino.Vault;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J54: the vault after a login with the store set up, through the feature the registry gives.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class VaultTests : StoreTestBase
    {
        /// <summary>
        /// A player without the subscription sees the offer to buy (the store lists no price for
        /// it), and a claim pays nothing.
        /// </summary>
        [Fact]
        public void UnsubscribedPlayerIsOfferedTheVaultAndClaimsNothing()
        {
            LogInWithStore();
            long chipsBefore = player.chips;
            VaultFeature vault = RequestFeature<VaultFeature>();
            Assert.NotNull(vault);
            Assert.Equal(VaultFeature.State.CanBuy, vault.currentState);
            Assert.False(vault.subscribed);
            Assert.Equal(7, vault.purchaseDetails.days);
            Assert.Equal("vault_7_days", vault.purchaseDetails.productId);
            Assert.Null(vault.purchaseDetails.localizedPrice);

            bool updated = false;
            vault.OnStatusUpdated += () => updated = true;
            vault.RefreshStatus(true, false);
            RunFramesUntil(() => updated);
            Assert.Equal(VaultFeature.State.CanBuy, vault.currentState);
            Assert.Equal(0, vault.claimedChips);
            Assert.Equal(chipsBefore, player.chips);
        }
    }
}
