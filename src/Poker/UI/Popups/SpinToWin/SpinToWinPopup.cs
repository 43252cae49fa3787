/*
 * Popup that offers a paid spin of the multiplier wheel, lets the player spin once the purchase is
 * complete, and shows the winnings before closing. InitializePopup hooks the wheel controller's
 * start and stop events and fills in the offer layout. The start handler switches to the
 * in-progress layout and the stop handler shows the purchased, multiplier and granted amounts.
 * Handlers fetch the cached SpinToWinFeature again each time instead of storing it. Clicks, views
 * and closes are reported through TrackOfferPopupEngagement.
 */
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.SpinToWin;
using Wellezo.Poker.Payments;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups.SpinToWin
{
    public class SpinToWinPopup : Popup
    {
        /// <summary>
        /// MultiplierPercentageLocKey is also used by WheelWedge to label each wedge.
        /// </summary>
        public const string Name = "SpinToWinPopup";
        public const string MultiplierPercentageLocKey = "stw.multiplierPercent";

        private const string PreSpinLowerLabelLocKey = "stw.offer.preSpin.lowerHeadline.label";

        private const string WinLowerLabelLocKey = "stw.offer.win.lowerHeadline.label";

        /// <summary>
        /// Class values for the tracking reports of the offer view and the collect confirmation.
        /// </summary>
        private const string ZtrackOfferClass = "tin_offer";
        private const string ZtrackConfirmationClass = "tin_confirmation";
        [SerializeField]
        [RequireField]
        private WheelController wheelController;

        [RequireField]
        [SerializeField]
        private GameObject noThanksButton;

        [SerializeField]
        [RequireField]
        private GameObject buySpinButton;

        [SerializeField]
        [RequireField]
        private GameObject spinButton;

        [SerializeField]
        [RequireField]
        private GameObject collectButton;

        [RequireField]
        [SerializeField]
        private GameObject preSpinLabels;

        [SerializeField]
        [RequireField]
        private UILabel potentialWinningsLabel;

        [SerializeField]
        [RequireField]
        private UILabel bottomBodyLabel;

        [RequireField]
        [SerializeField]
        private GameObject postSpinLabels;

        [SerializeField]
        [RequireField]
        private UILabel chipsPurchasedLabel;

        [SerializeField]
        [RequireField]
        private UILabel multiplierLabel;

        [SerializeField]
        [RequireField]
        private UILabel chipsGrantedLabel;

        [SerializeField]
        [RequireField]
        private GameObject vipWinningsContainer;

        [SerializeField]
        [RequireField]
        private UILabel vipWinningsLabel;

        [RequireField]
        [SerializeField]
        private GameObject goodLuckLabel;

        [RequireField]
        [SerializeField]
        private UIButton spinUIButton;

        [SerializeField]
        [RequireField]
        private UIButton collectUIButton;

        [SerializeField]
        [RequireField]
        private UnityEngine.Animation wheelRollInAnimation;

        /// <summary>
        /// Pooled prefab requested on collect. chipExplosionAnimationTime is how many seconds the
        /// popup waits before dismissing.
        /// </summary>
        [RequireField]
        [SerializeField]
        private string chipExplosionName = "VFX_Lucky_chip_win_mega";

        [RequireField]
        [SerializeField]
        private float chipExplosionAnimationTime = 2f;

        /// <summary>
        /// Removes the handlers so the wheel controller holds no delegates to this destroyed popup.
        /// </summary>
        public override void OnDestroy()
        {
            wheelController.OnSpinStarted -= this.PopulateSpinInProgressContent;
            wheelController.OnSpinStopped -= this.PopuplatePostSpinContent;
            base.OnDestroy();
        }

        /// <summary>
        /// Must run before the popup's handlers are used. If the feature is missing, it logs and
        /// dismisses without subscribing.
        /// </summary>
        public void InitializePopup()
        {
            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();

            if (feature == null)
            {
                Casino.Singleton<Log>.instance.Error("SpinToWinOfferPopup.InitializePopup - Feature is not instantiated. Could not popuplate popup with data. Dismissing popup.");
                Dismiss();
                return;
            }

            // Removing before adding keeps each handler subscribed once even when InitializePopup
            // runs more than once.
            wheelController.OnSpinStarted -= this.PopulateSpinInProgressContent;
            wheelController.OnSpinStarted += this.PopulateSpinInProgressContent;

            wheelController.OnSpinStopped -= this.PopuplatePostSpinContent;
            wheelController.OnSpinStopped += this.PopuplatePostSpinContent;

            this.PopuplateOfferContent();
        }

        /// <summary>
        /// Reads the feature without a null check and relies on InitializePopup having checked it
        /// first.
        /// </summary>
        private void PopuplateOfferContent()
        {
            preSpinLabels.SetActive(true);
            postSpinLabels.SetActive(false);

            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            // The multiplier factor becomes a percent for the label, so a maxMultiplier of 2.5 is
            // passed as 250.
            potentialWinningsLabel.text = SpinToWinPopup.MultiplierPercentageLocKey.ZLocalize(feature.maxMultiplier * 100f);

            // Fallback price text used when there is no eligible purchase.
            string offerCost = "$0.00";
            if(feature.eligiblePurchase != null)
            {
                offerCost = feature.eligiblePurchase.localizedPrice;
            }

            bottomBodyLabel.text = SpinToWinPopup.PreSpinLowerLabelLocKey.ZLocalize(offerCost);

            // Only a completed purchase swaps the buy and no-thanks buttons for the spin button.
            // In any other state the buttons keep their active state from before.
            if(feature.currentState == SpinToWinPurchaseState.SpinPurchaseCompleted)
            {
                buySpinButton.SetActive(false);
                noThanksButton.SetActive(false);
                spinButton.SetActive(true);
                TrackOfferPopupEngagement(ZTrackConst.Class.tin_spin.ToString(), ZTrackConst.Genus.view.ToString(), string.Empty);
            }
        }

        /// <summary>
        /// Runs on OnSpinStarted. It disables the spin button so no second spin can start while the
        /// wheel turns.
        /// </summary>
        private void PopulateSpinInProgressContent()
        {
            preSpinLabels.SetActive(false);
            goodLuckLabel.SetActive(true);
            spinUIButton.isEnabled = false;
        }

        /// <summary>
        /// Runs on OnSpinStopped. The multiplier label uses the controller's
        /// selectedMultiplierValue, which is already a percent.
        /// </summary>
        private void PopuplatePostSpinContent()
        {
            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();

            goodLuckLabel.SetActive(false);
            spinButton.SetActive(false);
            collectButton.SetActive(true);
            postSpinLabels.SetActive(true);

            // Cleared first so text from an earlier result never stays on screen.
            vipWinningsLabel.text = string.Empty;

            if (feature != null)
            {
                chipsPurchasedLabel.text = StringFormatUtility.FormatLongForDollarCurrency(feature.basePurchaseChipAmount, true);
                multiplierLabel.text = SpinToWinPopup.MultiplierPercentageLocKey.ZLocalize(wheelController.selectedMultiplierValue);
                chipsGrantedLabel.text = StringFormatUtility.FormatLongForDollarCurrency(feature.totalChipAmountGranted, true);

                // With no VIP points the container is hidden and the method returns. With points,
                // the container's active state is left as it was.
                if(feature.totalVipPointsGranted <= 0)
                {
                    vipWinningsContainer.SetActive(false);
                    return;
                }
                vipWinningsLabel.text = SpinToWinPopup.WinLowerLabelLocKey.ZLocalize(StringFormatUtility.FormatLongForShortCurrency(feature.totalVipPointsGranted, false, 2, 0, 1));
            }
        }

        /// <summary>
        /// The click is tracked every time. The offer is accepted, the purchase started and the
        /// popup dismissed only when an eligible purchase exists; otherwise the popup stays open.
        /// </summary>
        public void OnBuySpinClicked()
        {
            TrackOfferPopupEngagement(ZtrackOfferClass, ZTrackConst.Genus.click.ToString(), string.Empty);

            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null && feature.eligiblePurchase != null)
            {
                feature.SetSpinOfferAsAccepted();
                PurchaseUtility.PurchaseItem(feature.eligiblePurchase);
                Dismiss();
            }
        }

        /// <summary>
        /// Disabling the button first stops repeated taps from requesting more explosions and
        /// dismissals.
        /// </summary>
        public void OnCollectClicked()
        {
            collectUIButton.isEnabled = false;

            string pid = string.Empty;

            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null)
            {
                pid = feature.basePurchaseChipAmount.ToString();
            }

            TrackOfferPopupEngagement(ZtrackConfirmationClass, ZTrackConst.Genus.click.ToString(), pid);

            // Asks the pool for the explosion at the collect button's transform, with
            // PlayChipExplosion as the callback.
            Casino.Unity.BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, chipExplosionName, collectButton.transform, this.PlayChipExplosion);
        }

        /// <summary>
        /// The delayed dismiss starts even when the pool returns null, so the popup still closes.
        /// </summary>
        public void PlayChipExplosion(GameObject requestedPrefab)
        {
            if(requestedPrefab != null)
            {
                requestedPrefab.SetActive(true);
            }            

            StartCoroutine(WaitAndDismiss());
        }

        private IEnumerator WaitAndDismiss()
        {
            yield return new WaitForSeconds(chipExplosionAnimationTime);
            Dismiss();
        }

        /// <summary>
        /// Closing declines the offer before dismissing. BackButtonPressed declines the same way
        /// before the base handling.
        /// </summary>
        public void OnClose()
        {
            OnCancel();
            Dismiss();
        }

        public override void BackButtonPressed()
        {
            OnCancel();
            base.BackButtonPressed();
        }

        /// <summary>
        /// Blocking in every state except SpinPurchaseOffered, so a popup shown after purchase
        /// blocks. Not blocking when the feature is missing.
        /// </summary>
        public override bool IsBlocking()
        {
            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null)
            {
                return feature.currentState != SpinToWinPurchaseState.SpinPurchaseOffered;
            }

            return false;
        }

        /// <summary>
        /// Reports the close and marks the offer declined if the feature exists.
        /// </summary>
        private void OnCancel()
        {
            TrackOfferPopupEngagement(ZtrackOfferClass, ZTrackConst.Genus.close.ToString(), string.Empty);

            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null)
            {
                feature.SetSpinOfferAsDeclined();
            }
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// The roll-in animation plays only when the feature exists and the purchase is not
        /// completed. The view is tracked either way.
        /// </summary>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null && feature.currentState != SpinToWinPurchaseState.SpinPurchaseCompleted)
            {
                wheelRollInAnimation.Play();
            }
            TrackOfferPopupEngagement(ZtrackOfferClass, ZTrackConst.Genus.view.ToString(), string.Empty);
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// The literal string "null" is reported for phylum and family when the feature or its
        /// purchase is missing.
        /// </summary>
        private void TrackOfferPopupEngagement(string trackClass, string trackGenus, string mileStone)
        {
            string phylum = "null";
            string family = "null";
            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null)
            {
                phylum = feature.GetPurchaseLocationPhylum();
                if(feature.eligiblePurchase != null)
                {
                    family = feature.eligiblePurchase.pid;
                }
            }
           
            new ZTrackReport()
                .CounterStrict(ZTrackConst.Counter.flow)
                .KingdomStrict(ZTrackConst.Kingdom.popup_dialog)
                .PhylumStrict(phylum)
                .ClassStrict(trackClass)
                .FamilyStrict(family)
                .GenusStrict(trackGenus)
                .Milestone(mileStone)
                .Report();
        }
    }
}
