using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Utility;

using Wellezo.Casino.Unity.UI.Popups;

using Wellezo.Casino.Payments;

namespace Wellezo.Poker.Unity.CustomSale
{
    /// <summary>
    /// The generic custom load processor used by the popup factory to create a popup and load it 
    /// once the purchase system has finished starting up.
    /// </summary>
    public class CustomSaleCustomLoad : PopupCustomLoad
    {
        /// <summary>
        /// Lever key whose value is in milliseconds. A missing value or 0 means waiting for
        /// purchase startup with no timeout.
        /// </summary>
        private const string PopupTimeoutLengthInMilliseconds = "feature.UnifiedClient.CustomSaleTimeoutPeriodInMilliseconds";

        private PopupLoaded customLoadCompleteCallback; //The method which needs to be called to end this load process
        private GameObject salePopupInstance; //Needed down the line to call the custom load complete callback!

        public void OnDestroy()
        {
            ResetPopupLoadState();
        }

        /// <summary>
        /// Makes the load one-shot. It detaches both purchase events, cancels a pending timeout and
        /// clears the callback, so no later event can report a second result.
        /// </summary>
        private void ResetPopupLoadState()
        {
            PurchaseManager.instance.purchaseStartupComplete -= onPurchaseStartupComplete;
            PurchaseManager.instance.purchaseStartupFailed -= onPurchaseStartupFailed;
            CasinoUtility.CancelInvokeByRequester(this);
            this.customLoadCompleteCallback = null;
            this.salePopupInstance = null;
        }

        public override void DoCustomLoad(GameObject popupInstance, PopupLoaded popupLoaded)
        {
            if (popupInstance == null || popupLoaded == null)
            {
                Singleton<Log>.instance.Error("CustomSaleCustomLoad.DoCustomLoad null callback or popup instance");
                return;
            }

            // When purchases are already ready, the load finishes at once, with no subscriptions
            // and no timeout.
            if (PurchaseManager.instance.IsReadyForPurchase())
            {
                popupLoaded(popupInstance, true);
                return;
            }

            this.customLoadCompleteCallback = popupLoaded;
            this.salePopupInstance = popupInstance;

            PurchaseManager.instance.purchaseStartupComplete += onPurchaseStartupComplete;
            PurchaseManager.instance.purchaseStartupFailed += onPurchaseStartupFailed;

            // For example, a lever value of 5000 fails the load after 5 seconds if neither
            // purchase event has fired.
            long timeout = CasinoApp.instance.levers.Get<long>(PopupTimeoutLengthInMilliseconds, 0L); // Default to no timeout
            if (timeout > 0)
            {
                // Safeguard against never loading this popup in case the purchase startup
                // does not come back.
                CasinoUtility.InvokeAfterDelay(this, timeout, onPopupLoadTimeout);
            }
        }

        /// <summary>
        /// This is the callback we get if the purchase startup has timed out, 
        /// no further updates to this popup should be made.
        /// </summary>
        private void onPopupLoadTimeout()
        {
            Singleton<Log>.instance.Warning("CustomSaleCustomLoad.onPopupLoadTimeout: Failing load, users won't see custom sale");

            // The callback is null once a result has already been reported or the state was reset.
            if (this.customLoadCompleteCallback != null)
            {
                this.customLoadCompleteCallback(this.salePopupInstance, false);
            }

            ResetPopupLoadState();
        }
        private void onPurchaseStartupComplete()
        {
            if (this.customLoadCompleteCallback != null)
            {
                this.customLoadCompleteCallback(this.salePopupInstance, true);
            }

            ResetPopupLoadState();
        }

        private void onPurchaseStartupFailed()
        {
            if (this.customLoadCompleteCallback != null)
            {
                this.customLoadCompleteCallback(this.salePopupInstance, false);
            }

            ResetPopupLoadState();
        }
    }
}
