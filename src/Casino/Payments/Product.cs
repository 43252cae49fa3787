/*
 * A read-only description of one store product: the purchaseable it sells, its SKU and name, and
 * its price both localized and unlocalized.
 */
namespace Wellezo.Casino.Payments
{
    public class Product
    {
        public Product(IPurchaseable purchaseable,
            string sku, string name, Price price, Price unlocalizedPrice, Price originalPrice, Price unlocalizedOriginalPrice)
        {
            this.purchaseable = purchaseable;
            this.sku = sku;
            this.name = name;
            this.price = price;
            this.unlocalizedPrice = unlocalizedPrice;
            this.originalPrice = originalPrice;
            this.unlocalizedOriginalPrice = unlocalizedOriginalPrice;
        }

        /// <summary>
        /// Chains to the full constructor with both original prices set to null. Anyone reading
        /// originalPrice or unlocalizedOriginalPrice must therefore allow for null.
        /// </summary>
        public Product(IPurchaseable purchaseable,
            string sku, string name, Price price, Price unlocalizedPrice) : this(purchaseable, sku, name, price, unlocalizedPrice, null, null)
        { }

        public IPurchaseable purchaseable { get; private set; }
        public string sku { get; private set; }
        public string name { get; private set; }
        public Price price { get; private set; }
        public Price unlocalizedPrice { get; private set; }
        public Price originalPrice { get; private set; }
        public Price unlocalizedOriginalPrice { get; private set; }
    }
}
