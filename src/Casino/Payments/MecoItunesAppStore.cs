/*
 * The store variant used for both iOS SKUs. It keeps all of MecoAppStore's behaviour and only
 * reports the AppleAppStore processing mode.
 */
using Economy;
using Wellezo.Casino.Economy;
using Wellezo.Casino.Payments;

namespace Wellezo.Casino.Payments
{
    public class MecoItunesAppStore : MecoAppStore
    {
        public MecoItunesAppStore()
            : base()
        {
        }

        public override PurchaseProcessingMode getPurchaseProcessingMode()
        {
            return PurchaseProcessingMode.AppleAppStore;
        }
    }
}
