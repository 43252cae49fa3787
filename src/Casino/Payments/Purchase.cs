/*
 * Records one purchase of a product in a given quantity. It starts in the Created state, stamped
 * with the local time of construction, with an empty receipt signature and an empty transaction
 * id.
 */
using System;

namespace Wellezo.Casino.Payments
{
    /// <summary>
    /// This class tries to mimic the Purchase class from Amazon
    /// </summary>
    public class Purchase
    {
        public enum PurchaseState
        {
            Created,
            Canceled,
            PaymentFailed,
            Paid,
            GrantFailed,
            Granted
        }

        public Purchase(Product product, uint quantity)
        {
            this.product = product;
            this.purchaseState = PurchaseState.Created;
            // DateTime.Now is local time, so this stamp changes meaning across time zones and
            // daylight-saving shifts.
            this.purchaseTime = DateTime.Now;
            this.quantity = quantity;

            receiptSignature = string.Empty;
            transactionId = string.Empty;
        }

        /// <summary>
        /// Every property has a private setter, and the constructor is the only code here that
        /// assigns them.
        /// </summary>
        public Product product { get; private set; }
        public PurchaseState purchaseState { get; private set; }
        public DateTime purchaseTime { get; private set; }
        public uint quantity { get; private set; }

        public string receiptSignature { get; private set; }
        public string transactionId { get; private set; }
    }
}
