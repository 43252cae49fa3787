namespace Economy
{
    /// <summary>
    /// Proof of a paid store purchase, which the game server verifies before it grants anything.
    /// </summary>
    public class StoreReceipt
    {
        public StoreReceipt(string sku, Price price, string transactionId, string receiptData, string signature, string receiptUser)
        {
            Sku = sku;
            Price = price;
            TransactionId = transactionId;
            ReceiptData = receiptData;
            Signature = signature;
            ReceiptUser = receiptUser;
        }

        public string Sku { get; private set; }

        public Price Price { get; private set; }

        public string TransactionId { get; private set; }

        public string ReceiptData { get; private set; }

        public string Signature { get; private set; }

        /// <summary>
        /// The store account that paid, which some stores' receipts are checked against.
        /// </summary>
        public string ReceiptUser { get; private set; }
    }
}
