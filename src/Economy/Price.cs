namespace Economy
{
    /// <summary>
    /// A price as the platform store shows it: an amount in the store's currency.
    /// </summary>
    public class Price
    {
        public Price(decimal value, string currencyCode)
        {
            Value = value;
            CurrencyCode = currencyCode;
        }

        public decimal Value { get; private set; }

        public string CurrencyCode { get; private set; }
    }
}
