/*
 * The store variant used for the Windows SKU. It keeps all of MecoAppStore's behaviour and only
 * reports the Windows8Store processing mode.
 */
using Economy;
using Wellezo.Casino.Economy;
using Wellezo.Casino.Payments;

namespace Wellezo.Casino.Payments
{
    public class MecoWindowsAppStore : MecoAppStore
    {
        public MecoWindowsAppStore()
            : base()
        {
        }

        public override PurchaseProcessingMode getPurchaseProcessingMode()
        {
            return PurchaseProcessingMode.Windows8Store;
        }
    }
}
