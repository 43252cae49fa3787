using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J54: the lobby's vault shows its state from the server; a player without the vault is
    /// offered it and its button leads to the buy page.
    /// </summary>
    public class VaultTests : EconomyStartTestBase
    {
        [Fact]
        public void UnboughtVaultIsOfferedAndLeadsToTheBuyPage()
        {
            TapGuestLogin();
            Tap("VaultButton");
            WaitForText("The Vault: $10,000 a day for 7 days");
            Tap("VaultActionButton");
            WaitFor("BuyPagePopup(Clone)");
            Assert.Null(Find("VaultPopup(Clone)"));
        }
    }
}
