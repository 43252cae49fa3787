using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Vault;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Loyalty;

namespace Wellezo.Poker.UI.Vault {
  /// <summary>
  /// Plays the vault open, shows the payout labels, then closes the vault after closeDelay.
  /// </summary>
  public class VaultAnimationController : Behavior {

    const string kPayoutPrefix = "+";
    const string kOpenAnimationName = "VaultOpen";
    const string kCloseAnimationName = "VaultClose";

    [SerializeField, RequireField]
    private Animation animationComponent;

    [SerializeField, RequireField]
    private MoveTowardsAnimation moveAnimation;

    [SerializeField, RequireField]
    private UILabel baseChipPayout;

    [SerializeField, RequireField]
    private UILabel loyaltyBonusPayout;

    [SerializeField, RequireField]
    private LoyaltyBadgeLoader loyaltyBadge;

    private GameObject startAnchor;
    private GameObject endAnchor;

    [SerializeField]
    private long closeDelay = 4000L;

    /// Cleanup any dependencies of this class.
    /// Cancel any active functions calls, etc.
    public void OnDestroy() {
      // Cancels the pending CloseVault so it cannot run on a destroyed object.
      CasinoUtility.CancelInvokeByRequester(this);
    }

    /// <summary>
    /// Plays the entire set of animations for the vault.
    /// Call this function once, and the delayed close will be triggered.
    /// </summary>
    public void PlayAnimation() {
      // Each call schedules its own CloseVault, so calling twice closes twice.
      OpenVault();

      // Schedule the callback to close the vault after the 
      // intended animation time.
      CasinoUtility.InvokeAfterDelay(this, closeDelay, CloseVault);
    }

    /// <summary>
    /// Sets the play anchors to move the vault between.
    /// The anchors will be moved to during open and close and these consistent
    /// points will be used for the two anchors.
    /// </summary>
    public void SetStartEndAnchor(GameObject startAnchor, GameObject endAnchor) {
      this.startAnchor = startAnchor;
      this.endAnchor = endAnchor;
    }

    private void OpenVault() {
      // Running the animation requires setting the target, starting the move animation
      // then telling the animator to run the Open Animation.

      UpdateLabels();
      animationComponent.Play(kOpenAnimationName);

      // SetStartEndAnchor must be called before PlayAnimation so both destinations are set.
      moveAnimation.destination = endAnchor;
      moveAnimation.StartAnimation();
    }

    private void CloseVault() {
      moveAnimation.destination = startAnchor;
      moveAnimation.StartAnimation();

      animationComponent.Play(kCloseAnimationName);
    }

    private void UpdateLabels() {
      // Requires VaultFeature to be cached already, since its fields are read without a check.
      VaultFeature vaultFeature = CasinoApp.instance.features.GetCached<VaultFeature>();
      long chipsAmount = vaultFeature.purchaseDetails.dailyChips;
      // The loyalty bonus is whatever was claimed beyond the daily chips. For example, 15000
      // claimed with 10000 daily gives a 5000 bonus, shown as "+" and then the formatted amount.
      long loyaltyAmount = vaultFeature.claimedChips - chipsAmount;

      // When there are no daily chips, the base label keeps its existing text.
      if (chipsAmount > 0) {
        baseChipPayout.text = kPayoutPrefix + StringFormatUtility.FormatLongForDollarCurrency(chipsAmount);
      }

      if (loyaltyAmount > 0) {
        loyaltyBonusPayout.text = kPayoutPrefix + StringFormatUtility.FormatLongForDollarCurrency(loyaltyAmount);
      } else {
        // A zero or negative bonus hides both the bonus label and the loyalty badge.
        loyaltyBonusPayout.enabled = false;
        loyaltyBadge.enabled = false;
      }
    }
  }
}
