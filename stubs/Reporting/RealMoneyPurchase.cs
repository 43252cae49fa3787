// Stand-in for the purchase-reporting SDK (namespace Reporting): a completed real-money purchase
// as the app store hands it over. It holds its fields and reports nothing anywhere.
namespace Reporting
{
    public class RealMoneyPurchase
    {
        public RealMoneyPurchase(string itemSku, int quantity, LocalizedPrice itemLocalizedPrice, string transactionIdentifier,
            string receiptData, string receiptSignature)
        {
            ItemSku = itemSku;
            Quantity = quantity;
            ItemLocalizedPrice = itemLocalizedPrice;
            TransactionIdentifier = transactionIdentifier;
            ReceiptData = receiptData;
            ReceiptSignature = receiptSignature;
        }

        public string ItemSku { get; private set; }

        public int Quantity { get; private set; }

        /// <summary>
        /// The price in the store's currency, as the store showed it.
        /// </summary>
        public LocalizedPrice ItemLocalizedPrice { get; private set; }

        public string TransactionIdentifier { get; private set; }

        public string ReceiptData { get; private set; }

        public string ReceiptSignature { get; private set; }

        public class LocalizedPrice
        {
            public LocalizedPrice(decimal value, string currencyCode)
            {
                Value = value;
                CurrencyCode = currencyCode;
            }

            public decimal Value { get; private set; }

            public string CurrencyCode { get; private set; }
        }
    }
}
