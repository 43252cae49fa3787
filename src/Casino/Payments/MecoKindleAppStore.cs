/*
 * The store variant used for the Amazon SKU. It keeps all of MecoAppStore's behaviour and only
 * reports the AmazonAppStore processing mode.
 */
using Economy;
using Wellezo.Casino.Economy;
using Wellezo.Casino.Payments;

namespace Wellezo.Casino.Payments
{
    public class MecoKindleAppStore : MecoAppStore
    {
        public MecoKindleAppStore() : base()
        {
        }

        public override PurchaseProcessingMode getPurchaseProcessingMode()
        {
            return PurchaseProcessingMode.AmazonAppStore;
        }
    }
}
