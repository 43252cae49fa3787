/*
 * Runs the spin-to-win purchase flow. An Ajax request fetches the wheel's multiplier values and a
 * HUD flag; on success the feature checks the cached products for eligible packages and subscribes
 * to the purchase manager's events. Those events drive currentState: an eligible purchase moves to
 * EligiblePurchaseInProgress and TryShowPopup shows the offer. If the offer is accepted, the next
 * purchase is the wheel spin, whose verification response supplies the landing index and bonus
 * chips, and the next popup completes the flow. Cancels, failures and unexpected states reset the
 * flow, and a regular purchase confirmation is shown when the spin is declined or cancelled, or
 * when the popup fails to load.
 */
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.UI.Popups.SpinToWin;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.Features.SpinToWin
{
    [CasinoFeature("feature.UnifiedClient.SpinToWinFeature")]
    public class SpinToWinFeature : AjaxFeature
    {
        // Public Constants
        public const string Name = "feature.UnifiedClient.SpinToWinFeature";
        public const string Channel = "SpinToWin";

        // Private Constants
        private const string BonusChipAmountWonKey = "amount";
	    private const string Multiplier = "SpinToWinMultiplierIndex";
        private const string ZTrackKingdom = "eligible_purchase";
        private const string ZTrackClassWheelPurchase = "wheel";
        private const string ZTrackClassBasePurchase = "base";

        // Private Member Variables
        private bool internalBuyPageButtonHudOn;
        /// <summary>
        /// Sums the loyalty points of the base purchase and the wheel purchase, and is cleared at
        /// each new flow start. For example, 50 points for the base and then 30 for the wheel gives
        /// 80.
        /// </summary>
        private long totalVipPointsGrantedForSpinPurchase;

        /// <summary>
        /// Base purchase details kept for the regular confirmation popup. ResetPurchaseState does
        /// not clear them, so a decline or cancel after the base purchase still shows its amounts.
        /// </summary>
        private long grantedChipAmountOfEligiblePurchase;
        private long quantityOfEligiblePurchaseBought;
        private long grantedVipPointsOfEligiblePurchase;
        PurchaseableItem.ProductType productTypeOfEligiblePurchase;      
  
        /// <summary>
        /// Set by SetSpinOfferAsAccepted and used up by the next purchase start while the offer is
        /// showing.
        /// </summary>
        private bool offerAccepted;

        // Public Properties

        public float[] multiplierValues { get; private set; }
        public float maxMultiplier { get; private set; }
        /// <summary>
        /// True only when the server's HUD flag is on and at least one cached product is eligible.
        /// </summary>
        public bool buyPageButtonHudOn { get { return internalBuyPageButtonHudOn && hasEligiblePackagesOnBuyPage; } }
        public bool hasEligiblePackagesOnBuyPage { get; private set; }
        public PurchaseableItem eligiblePurchase { get; private set; }
        public long totalChipAmountGranted { get; private set; }
        public long totalVipPointsGranted { get { return totalVipPointsGrantedForSpinPurchase; } }
        /// <summary>
        /// Stays -1 until a verified spin response supplies the index, and GetRequest sets it back
        /// to -1.
        /// </summary>
        public int indexToLandOn { get; private set; }
        public SpinToWinPurchaseState currentState { get; private set; }

        // Public API
        public long basePurchaseChipAmount { get { return grantedChipAmountOfEligiblePurchase; } }

        protected override void Dispose(bool disposing)
        {
            UnsubscribeFromPurchaseManagerEvents();
            base.Dispose(disposing);
        }

        public void SetSpinOfferAsAccepted()
        {
            offerAccepted = true;
        }

        public void SetSpinOfferAsDeclined()
        {
            ResetPurchaseState();
            // Resetting returns the flow to None. The confirmation then shows the base purchase
            // details, which the reset leaves in place.
            ShowPurchaseConfirmationPopup();
        }

        protected override AjaxRequest GetRequest()
        {
            indexToLandOn = -1;

            Log.instance.Channel(Channel, "GetRequest - Feature ajax request initalized");
            return new SpinToWinRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
               return false;
            }

            return CheckResponseData(response);
        }

        private bool CheckResponseData(AjaxResponse response)
        {
            // Both the multiplier list key and the HUD flag key must be present for the response
            // to pass validation.
            return response.responseData.Contains(SpinToWinRequest.MultiplierValuesKey) && response.responseData.Contains(SpinToWinRequest.HudOnKey);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            Log.instance.Channel(Channel, "HandleSuccess - Feature ajax request passed validation.");
            internalBuyPageButtonHudOn = response.responseData.GetBool(SpinToWinRequest.HudOnKey, false);
            ProcessMultiplierResponseData(response);
            bool packagesSuccessful = CheckForEligiblePackages();

            // Initialization fails only when the product cache is missing; having no eligible
            // product still counts as success.
            FinishInitialization(packagesSuccessful);

            ResetPurchaseState();
            SubscribeToPurchaseManagerEvents();          
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Channel(Channel, "HandleFailure - Feature ajax request failed.");
            // No purchase handlers are subscribed on failure, so no purchase event reaches the
            // spin flow.
            FinishInitialization(false);
        }

        private bool CheckForEligiblePackages()
        {
            hasEligiblePackagesOnBuyPage = false;
            List<PurchaseableItem> products = PurchaseManager.instance.GetAllCachedProducts();

            if (products != null)
            {
                foreach (PurchaseableItem product in products)
                {
                    if (product.isSpinToWinEligible)
                    {
                        hasEligiblePackagesOnBuyPage = true;
                        break;
                    }
                }

                // Returns true whenever the product list exists, whether or not any product is
                // eligible.
                return true;
            }

            Log.instance.Error("SpinToWinFeature.CheckForEligiblePackages - Could not perform intersection for eligible packages. Feature will not be intialized.");
            return false;
        }

        public bool OfferExceedsChipLimit(PurchaseableItem item, PokerUserData userData)
        {
            // For example, quantity 1000 and maxMultiplier 2.5 give 2500 chips. With 9000 chips
            // already held, the total of 11500 exceeds a chipLimit of 10000, so this returns true.
            long totalMaxMultiplierChips = (long)System.Math.Round(item.quantity * maxMultiplier);
            totalMaxMultiplierChips +=  userData.totalChips;
            return totalMaxMultiplierChips > userData.chipLimit;
        }

        private void ProcessMultiplierResponseData(AjaxResponse response)
        {
            // Entries are strings parsed with Convert.ToSingle in the invariant culture; an empty or
            // unparsable entry throws. maxMultiplier starts at 0, so an empty list leaves it at 0.
            CheckableList multiplierValueList = response.responseData.GetArrayCheckable<CheckableList>(SpinToWinRequest.MultiplierValuesKey);
            multiplierValues = new float[multiplierValueList.Count];

            maxMultiplier = 0.0f;

            for (int i = 0; i < multiplierValueList.Count; i++)
            {
                float multiplierValue = System.Convert.ToSingle(multiplierValueList.GetString(i, string.Empty), System.Globalization.CultureInfo.InvariantCulture);
                multiplierValues[i] = multiplierValue;
                
                if(maxMultiplier < multiplierValue)
                {
                  maxMultiplier = multiplierValue;
                }
            }
        }

        private void PurchaseWheelSpinVerification(CheckableDictionary response)
        {
            // Verification data is read only for the wheel purchase; other states ignore it.
            if (currentState == SpinToWinPurchaseState.SpinPurchaseInProgress)
            {
                if (response != null && response.Contains(SpinToWinFeature.Multiplier))
                {
                    // A missing won amount counts as 0. For example, a 1000-chip base plus 1500
                    // won gives a totalChipAmountGranted of 2500.
                    long chipAmountWon = response.GetLong(BonusChipAmountWonKey, 0);
                    indexToLandOn = response.GetInt(SpinToWinFeature.Multiplier, -1);
                    totalChipAmountGranted = basePurchaseChipAmount + chipAmountWon;
                }
                else
                {
                    Log.instance.Error("SpinToWinFeature.PurchaseWheelSpinVerification - PaymentVerification failed. User was only granted base purchased amount. eligiblePid={0}", eligiblePurchase.pid);
                    // If the completion event arrives in this state, OnPurchaseCompleted resets
                    // the flow instead of tracking a wheel purchase.
                    currentState = SpinToWinPurchaseState.SpinPurchaseValidationFailed;
                }
            }
        }

        private void SubscribeToPurchaseManagerEvents()
        {
            // Unsubscribing first means a repeated successful response does not add each handler
            // twice.
            UnsubscribeFromPurchaseManagerEvents();
            PurchaseManager.instance.purchaseStarted +=  OnPurchaseStarted;
            PurchaseManager.instance.purchaseFailed += OnPurchaseFailed;
            PurchaseManager.instance.purchaseCanceled += OnPurchaseCanceled;
            PurchaseManager.instance.verifyPurchase +=  PurchaseWheelSpinVerification;
            PurchaseManager.instance.purchaseCompleted +=  OnPurchaseCompleted;
        }

        private void UnsubscribeFromPurchaseManagerEvents()
        {
            // Removing a delegate that was never added leaves the event unchanged, so Dispose can
            // run this after HandleFailure too.
            PurchaseManager.instance.purchaseStarted -= OnPurchaseStarted;
            PurchaseManager.instance.purchaseFailed -=  OnPurchaseFailed;
            PurchaseManager.instance.purchaseCanceled -=  OnPurchaseCanceled;
            PurchaseManager.instance.verifyPurchase -=  PurchaseWheelSpinVerification;
            PurchaseManager.instance.purchaseCompleted -= OnPurchaseCompleted;
        }
        
        private void OnPurchaseStarted(PurchaseableItem item)
        {
            switch (currentState)
            {
                case SpinToWinPurchaseState.None:
                case SpinToWinPurchaseState.SpinPurchaseCompleted:
                {
                    // Totals are cleared before each new flow, so points from an earlier spin do
                    // not carry over.
                    ResetSpinPurchaseComponentAmounts();

                    if (item.isSpinToWinEligible)
                    {
                        currentState = SpinToWinPurchaseState.EligiblePurchaseInProgress;
                        this.eligiblePurchase = item;
                    }
                    else
                    {
                        ResetPurchaseState();
                    }
                }
                break;
                case SpinToWinPurchaseState.SpinPurchaseOffered:
                {
                    // A purchase started while the offer is showing counts as the wheel purchase
                    // only if the player accepted. The flag is then cleared so it applies once.
                    if (offerAccepted)
                    {
                        currentState = SpinToWinPurchaseState.SpinPurchaseInProgress;
                        offerAccepted = false;
                    }
                    else
                    {
                        ResetPurchaseState();
                    }
                }
                break;
                // A start during any other state, such as an in-progress or failed one, abandons
                // the flow.
                default:
                {
                    ResetPurchaseState();
                }
                break;
            }
        }

        private void OnPurchaseCanceled(PurchaseableItem purchaseItem)
        {
            // Only a cancelled wheel purchase shows the base confirmation, because the base
            // purchase itself already completed.
            if (currentState == SpinToWinPurchaseState.SpinPurchaseInProgress)
            {
                ShowPurchaseConfirmationPopup();
            }

            ResetPurchaseState();
        }

        private void OnPurchaseFailed(PurchaseableItem purchaseItem, string message, Dictionary<string, string> failureDetails)
        {
            ResetPurchaseState();
        }

        private void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchasedItemId, PurchaseableItem item)
        {
            switch (currentState)
            {
                case SpinToWinPurchaseState.EligiblePurchaseInProgress:
                {
                    // Stored both for the spin result, through basePurchaseChipAmount, and for the
                    // regular confirmation popup.
                    grantedChipAmountOfEligiblePurchase = chipAmount;
                    quantityOfEligiblePurchaseBought = quantity;
                    grantedVipPointsOfEligiblePurchase = loyaltyPoints;
                    productTypeOfEligiblePurchase = productType;

                    TrackPackagePurchase(SpinToWinFeature.ZTrackClassBasePurchase);
                    totalVipPointsGrantedForSpinPurchase += loyaltyPoints;
                }
                break;
                case SpinToWinPurchaseState.SpinPurchaseInProgress:
                {
                    // The state stays SpinPurchaseInProgress here, which lets TryShowPopup show
                    // the spin result next.
                    TrackPackagePurchase(SpinToWinFeature.ZTrackClassWheelPurchase);
                    totalVipPointsGrantedForSpinPurchase += loyaltyPoints;
                }
                break;
                case SpinToWinPurchaseState.SpinPurchaseValidationFailed:
                {
                    ResetPurchaseState();
                }
                break;
                default:
                {
                    ResetPurchaseState();
                }
                break;
            }
        }

        public bool TryShowPopup()
        {
            // Only the two in-progress states have a popup to show.
            if (currentState == SpinToWinPurchaseState.EligiblePurchaseInProgress || currentState == SpinToWinPurchaseState.SpinPurchaseInProgress)
            {
                PopupFactory.instance.CreatePopup("SpinToWinPopup", OnPopupLoaded);
                return true;
            }

            return false;
        }

        private void OnPopupLoaded(GameObject popup)
        {
            if (popup != null)
            {
                // The state advances only once the popup exists: the eligible step becomes the
                // offer, and the spin step becomes completed, which lets the next eligible
                // purchase start a fresh flow.
                switch (currentState)
                {
                    case SpinToWinPurchaseState.EligiblePurchaseInProgress:
                    {
                        currentState = SpinToWinPurchaseState.SpinPurchaseOffered;
                    }
                    break;
                    case SpinToWinPurchaseState.SpinPurchaseInProgress:
                    {
                        currentState = SpinToWinPurchaseState.SpinPurchaseCompleted;
                    }    
                    break;
                }

                SpinToWinPopup spinToWinPopup = popup.GetComponent<SpinToWinPopup>();
                spinToWinPopup.InitializePopup();
            }
            else
            {
                // Resetting before the confirmation keeps a failed popup from leaving the flow
                // half-advanced.
                Log.instance.Error("SpinToWinFeature.OnSpinToWinPopupLoaded - Unable to Create Spin to Win popup. Showing regular purchase confirmation instead.");
                ResetPurchaseState();
                ShowPurchaseConfirmationPopup();
            }
        }
        
        /// <summary>
        /// Clears only the flow state, the eligible item, the offer flag and the accumulated
        /// totals. The base purchase details and indexToLandOn stay in place.
        /// </summary>
        private void ResetPurchaseState()
        {
            currentState = SpinToWinPurchaseState.None;
            eligiblePurchase = null;
            offerAccepted = false;
            ResetSpinPurchaseComponentAmounts();
        }

        private void ResetSpinPurchaseComponentAmounts()
        {
            this.totalChipAmountGranted = 0;
            this.totalVipPointsGrantedForSpinPurchase = 0;
        }
        
        private void ShowPurchaseConfirmationPopup()
        {
            PokerRouter.instance.ShowPurchaseConfirmationPopup(this.grantedChipAmountOfEligiblePurchase, this.quantityOfEligiblePurchaseBought, this.grantedVipPointsOfEligiblePurchase, this.productTypeOfEligiblePurchase);
        }

        public string GetPurchaseLocationPhylum()
        {
            if (BehaviorSingleton<ScreenManager>.instance.GetCurrentScreen() == "LobbyScreen")
            {
                return ZTrackConst.Phylum.lobby.ToString();
            }
            else
            {
                return ZTrackConst.Phylum.lobby.ToString();
            }
        }
      
        private void TrackPackagePurchase(string purchaseType)
        {
            string purchaseLocation = GetPurchaseLocationPhylum();
            // The literal text "null" is reported as the family when no eligible purchase is held.
            string purchasedItemPid = "null";
        
            if(this.eligiblePurchase != null)
            {
                purchasedItemPid = this.eligiblePurchase.pid;
            }
            
            // Each purchase report carries the kingdom eligible_purchase and the class base or
            // wheel, depending on which step completed.
            new ZTrackReport().
            CounterStrict(ZTrackConst.Counter.tin.ToString()).
            KingdomStrict(ZTrackKingdom).
            PhylumStrict(purchaseLocation).
            ClassStrict(purchaseType).
            FamilyStrict(purchasedItemPid).
            Report();
        }
    }
}
