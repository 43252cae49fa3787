namespace Wellezo.Casino.Payments
{
    /// <summary>
    /// The game's two currencies, which the buy page sells as chip and gold products.
    /// </summary>
    public enum ECasinoCurrencyType
    {
        Chips,
        Gold
    }
}
