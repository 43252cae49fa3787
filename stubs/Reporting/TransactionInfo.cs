// Stand-in for the purchase-reporting SDK (namespace Reporting): the store transaction handed to
// purchase tracking. It holds its fields and reports nothing anywhere.
namespace Reporting
{
    public class TransactionInfo
    {
        public TransactionInfo(string transactionIdentifier, string receiptData, string receiptSignature)
        {
            TransactionIdentifier = transactionIdentifier;
            ReceiptData = receiptData;
            ReceiptSignature = receiptSignature;
        }

        public string TransactionIdentifier { get; private set; }

        public string ReceiptData { get; private set; }

        public string ReceiptSignature { get; private set; }
    }
}
