/*
 * Builds the Payments_VerifyPurchase server request for one store transaction. The constructor
 * always sends the transaction identifier, the signature and the twiceIsNice flag. It then chooses
 * the transaction payload by device carrier. Amazon devices get a dictionary built by
 * CreateAmazonReceiptData, and every other carrier gets the raw transaction text under the android
 * key.
 */
using Reporting;
using System.Collections.Generic;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Zdk;

namespace Wellezo.Casino.Payments
{
    public class PaymentVerificationRequest : AjaxRequest
    {
        //used by both ios and android
        public const string TransactionIdentifierKey = "transactionIdentifier";

        //ios
        public const string IosTransactionKey = "iosTransaction";

        //android
        public const string AndroidTransactionKey = "androidTransaction";

        //windows
        public const string WindowsTransactionKey = "windowsTransaction";

        //amazon
        public const string AmazonTransactionKey = "amazonTransaction";

        //android and amazon
        public const string SignatureKey = "signature";
        /// <summary>
        /// Sent as a bool carrying the constructor's twiceIsNice argument as given.
        /// </summary>
        public const string TwiceIsNiceKey = "isTwiceIsNice";

        //amazon specific params
        private const string AmazonUserIdKey = "userId";

        private const string AmazonPurchaseTokenKey = "purchaseToken";

        public PaymentVerificationRequest(string transactionIdentifier, string transaction, string signature, string receiptUser, bool twiceIsNice) : base("Payments_VerifyPurchase")
        {
            AddParameter(TransactionIdentifierKey, transactionIdentifier);
            AddParameter(SignatureKey, signature);
            AddParameter(TwiceIsNiceKey, twiceIsNice);

            // The branch depends on the device carrier reported at construction time, not on which
            // store object made the purchase.
            if (DeviceInfo.currentDevice.carrierId == DeviceBase.CarrierId.Amazon)
            {
                // On Amazon the signature goes out twice: once under SignatureKey and again as the
                // purchase token inside this dictionary. The transaction argument is not sent at
                // all on this path.
                AddParameter(AmazonTransactionKey, CreateAmazonReceiptData(receiptUser, signature));
            }
            else
            {
                AddParameter(AndroidTransactionKey, transaction);
            }
        }

        /// <summary>
        /// Pairs the receipt user with the signature under the Amazon-specific keys, which are
        /// private to this request.
        /// </summary>
        private Dictionary<string, string> CreateAmazonReceiptData(string receiptUser, string signature)
        {
            return new Dictionary<string, string>()
            {
                {AmazonUserIdKey, receiptUser},
                {AmazonPurchaseTokenKey, signature}
            };
        }
    }
}
