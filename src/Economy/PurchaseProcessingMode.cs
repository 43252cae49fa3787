namespace Economy
{
    /// <summary>
    /// The platform store that takes the player's money and whose receipts the server checks.
    /// </summary>
    public enum PurchaseProcessingMode
    {
        None,
        AppleAppStore,
        GooglePlayStore,
        AmazonAppStore,
        Windows8Store
    }
}
