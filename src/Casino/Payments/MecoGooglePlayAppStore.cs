/*
 * The Android store variant. It keeps all of MecoAppStore's behaviour and only reports the
 * GooglePlayStore purchase processing mode.
 */
using Economy;
using Wellezo.Casino.Economy;
using Wellezo.Casino.Payments;

namespace Wellezo.Casino.Payments
{
    public class MecoGooglePlayAppStore : MecoAppStore
    {
        public MecoGooglePlayAppStore() : base()
        {
        }

        public override PurchaseProcessingMode getPurchaseProcessingMode()
        {
            return PurchaseProcessingMode.GooglePlayStore;
        }
    }
}
