/*
 * A read-only pair of an amount and a currency code. The second constructor copies both out of an
 * Economy.Price and casts its Value to double.
 */
namespace Wellezo.Casino.Payments
{
    public class Price
    {
        public double price { get; private set; }
        public string currencyCode { get; private set; }

        public Price(double price, string currencyCode)
        {
            this.price = price;
            this.currencyCode = currencyCode;
        }

        public Price(global::Economy.Price price)	
        {	
            this.price = (double)price.Value;	
            this.currencyCode = price.CurrencyCode;	
        }
    }
}
