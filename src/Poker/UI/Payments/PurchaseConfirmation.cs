/*
 * Fills the purchase confirmation popup with localized text for a purchase or a chip grant, and
 * reacts when it is destroyed. PopulateConfirmationPopup sets the amount, headline and loyalty
 * line and requests the sweepstakes and messaging features. It also switches to the twice is nice
 * headline when the amount exceeds twice that feature's base item. PopulatePopupWithChipGrantData
 * is a shorter path that takes a caller supplied title and message and always uses chips wording.
 * OnDestroy cancels the feature requests, raises PurchaseConfirmationAcknowledged and may send a
 * guest user to SecureGuestCreateScreen.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Sweepstakes;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Payments
{
    public class PurchaseConfirmation : Behavior
    {
        public delegate void PurchaseConfirmationAcknowledgedHandler();

        /// <summary>
        /// Static, so every subscriber hears each confirmation's destruction; it is raised from
        /// OnDestroy.
        /// </summary>
        public static event PurchaseConfirmationAcknowledgedHandler PurchaseConfirmationAcknowledged;

        [RequireField, SerializeField] private UILabel chipAmount;
        [RequireField, SerializeField] private UILabel headline;
        [SerializeField, RequireField] private UILabel purchase;
        [SerializeField, RequireField] private UILabel sweepstakesLabel;
        [SerializeField, RequireField] private UILabel twiceIsNiceLabel;
        [SerializeField, RequireField] private UILabel loyaltyPointLabel;
        [RequireField, SerializeField] private Popup confirmationPopup;
        [RequireField, SerializeField] UILabel popupButtonLabel;

        private const string DailyDripTextKey = "dailyDrip.XP.confirmation";
        private const string ChipsKey = "purchase.confirmation.chips";
        private const string GoldKey = "purchase.confirmation.gold";
        private const string NormalHeadLineTextKey = "message.purchaseSuccess.title";
        private const string NormalPurchaseTextKey = "purchase.confirmation.youHavePurchased";
        private const string LoyaltyPurchaseTextKey = "loyalty.purchase.confirmationLabel";
        private const string TwiceIsNiceHeadLineTextKey = "twiceisnice.purchase.confirmation.title";
        private const string TwiceIsNiceLabelKey = "twiceisnice.purchase.confirmationlabel";
        private const string PopupButtonLabelKey = "message.purchaseSuccess.buttonText";

        private const string SweepstakesLabelKey = "sweepstakes.entered";

        /// <summary>
        /// When true, destroying the popup while the user is a GuestUser requests
        /// SecureGuestCreateScreen.
        /// </summary>
        public bool enableGuestUpgrade = false;

        /// <summary>
        /// Holds both requests started in PopulateConfirmationPopup as one cancelable; starts empty
        /// so OnDestroy can cancel even if that method never ran.
        /// </summary>
        private ICancelable featureFeatureRequests = EmptyCancelable.Instance;

        public void PopulateConfirmationPopup(long amount, long quantity, long loyaltyPoints, PurchaseableItem.ProductType productType)
        {
            popupButtonLabel.text = PopupButtonLabelKey.ZLocalize();

            // A non-positive amount falls back to quantity, e.g. amount 0 and quantity 50 display
            // 50; the same value drives the twice is nice check below.
            long amountToDisplay = amount;

            if(amount <= 0)
            {
                amountToDisplay = quantity;
            }

            if(chipAmount != null)
            {
                chipAmount.text = GetPurchaseAmountString(amountToDisplay, productType);
            }

            headline.text = NormalHeadLineTextKey.ZLocalize();
            purchase.text = NormalPurchaseTextKey.ZLocalize();

            // The sweepstakes callback fills the sweepstakes label, and the messaging callback
            // hooks the manager to the popup's dismissal.
            featureFeatureRequests = CompositeCancelable.From
                (CasinoApp.instance.features.Request<SweepstakesFeature>(SweepstakesLoaded),
                 CasinoApp.instance.features.Request<AjaxMessagingManager>(OnMessagingManagerInitialized));

            sweepstakesLabel.text = string.Empty;
            sweepstakesLabel.enabled = false;

            loyaltyPointLabel.text = string.Empty;
            loyaltyPointLabel.gameObject.SetActive(false);

            // The loyalty line is hidden first and shown only for a positive point count.
            if(loyaltyPoints > 0)
            {
                loyaltyPointLabel.gameObject.SetActive(true);

                loyaltyPointLabel.text =
                    LoyaltyPurchaseTextKey.ZLocalize(StringFormatUtility.FormatLong(loyaltyPoints));
            }

            var twiceIsNiceFeature = PokerApp.instance.features.GetCached<TwiceIsNiceFeature>("TwiceIsNice");

            // Without the feature or its base item, the twice is nice label is hidden and the
            // normal headline stays.
            if(twiceIsNiceFeature == null || twiceIsNiceFeature.twiceIsNiceBaseItem == null)
            {
                twiceIsNiceLabel.text = string.Empty;
                twiceIsNiceLabel.gameObject.SetActive(false);
                return;
            }

            // E.g. a base item quantity of 1000 gives 2000, and a displayed amount of 5000 leaves
            // 3000 for the headline while the label names the 2000; an amount of 2000 or less
            // hides the label.
            long baseTwiceIsNiceQuantity = (twiceIsNiceFeature.twiceIsNiceBaseItem.quantity * 2);
            long purchaseQuantity = amountToDisplay - baseTwiceIsNiceQuantity;

            if(purchaseQuantity <= 0)
            {
                twiceIsNiceLabel.text = string.Empty;
                twiceIsNiceLabel.gameObject.SetActive(false);
                return;
            }

            string bonusAmountString = GetAmountString(purchaseQuantity);

            headline.text = TwiceIsNiceHeadLineTextKey.ZLocalize(bonusAmountString);

            string baseTwiceIsNiceString = GetPurchaseAmountString(baseTwiceIsNiceQuantity, productType);

            twiceIsNiceLabel.text = TwiceIsNiceLabelKey.ZLocalize(baseTwiceIsNiceString);
        }

        /// <summary>
        /// Sets no button label and starts no feature requests, and it words the amount as chips
        /// whatever was granted.
        /// </summary>
        public void PopulatePopupWithChipGrantData(string title, string grantMessage, long grantAmount, long loyaltyPoints = 0)
        {
            sweepstakesLabel.text = string.Empty;
            sweepstakesLabel.enabled = false;
            twiceIsNiceLabel.gameObject.SetActive(false);

            headline.text = title;
            purchase.text = grantMessage;
            chipAmount.text = GetPurchaseAmountString(grantAmount, PurchaseableItem.ProductType.PurchaseableItem);

            loyaltyPointLabel.text = string.Empty;
            loyaltyPointLabel.gameObject.SetActive(false);

            if (loyaltyPoints > 0)
            {
                loyaltyPointLabel.gameObject.SetActive(true);
                loyaltyPointLabel.text =
                    LoyaltyPurchaseTextKey.ZLocalize(StringFormatUtility.FormatLong(loyaltyPoints));
            }
        }

        private void SweepstakesLoaded(SweepstakesFeature sweepstakesFeature)
        {
            // The text is set either way, but the label is enabled only while the sweepstakes is
            // active.
            sweepstakesLabel.enabled = sweepstakesFeature.isActive;
            sweepstakesLabel.text = SweepstakesLabelKey.ZLocalize();
        }

        private void OnMessagingManagerInitialized(AjaxMessagingManager messagingManager)
        {
            // Subscribes the manager's handler to this popup's dismissed event.
            confirmationPopup.dismissed += messagingManager.OnPurchaseConfirmationDismissal;
        }

        private string GetPurchaseAmountString(long amount, PurchaseableItem.ProductType productType)
        {
            string amountString = GetAmountString(amount);

            // Only the PurchaseableItem product type uses chips wording; every other type uses the
            // gold key.
            if(productType == PurchaseableItem.ProductType.PurchaseableItem)
            {
                return ChipsKey.ZLocalize(amountString);
            }

            return GoldKey.ZLocalize(amountString);
        }

        private string GetAmountString(long amount)
        {
            return StringFormatUtility.FormatLongForShortCurrency(amount);
        }

        public void OnDestroy()
        {
            featureFeatureRequests.Cancel();

            // Checked for null because the static event has no handlers until some code
            // subscribes.
            if(PurchaseConfirmationAcknowledged != null)
            {
                PurchaseConfirmationAcknowledged();
            }

            if(!enableGuestUpgrade)
            {
                return;
            }

            // Reached only when enableGuestUpgrade is set; users who are not guests close without
            // the redirect.
            if(CasinoApp.instance.user is GuestUser)
            {
                BehaviorSingleton<ScreenManager>.instance.RequestScreenAsync("SecureGuestCreateScreen");
            }
        }
    }
}
