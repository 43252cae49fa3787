using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Vault;

namespace Wellezo.Poker.UI.Vault {
  /// <summary>
  /// The vault's popup: shows the state VaultFeature reports. Its button sends a player who can
  /// buy the vault (or whose vault expired) to the buy page, and claims the day's chips of a full
  /// vault, whose payout VaultAnimationController then plays.
  /// </summary>
  public class VaultPopup : Popup {

    public const string Name = "VaultPopup";

    /// <summary>
    /// One text per state, e.g. "vault.status.CanBuy", formatted with the daily chips, the days
    /// bought and the days left.
    /// </summary>
    private const string StatusLocKeyFormat = "vault.status.{0}";

    public UILabel statusLabel;
    public VaultAnimationController vaultAnimation;
    public GameObject closedAnchor;
    public GameObject openAnchor;

    private VaultFeature vaultFeature;
    private bool isClaiming;
    private ICancelable vaultFeatureRequest = EmptyCancelable.Instance;

    public override void Start() {
      base.Start();
      vaultAnimation.SetStartEndAnchor(closedAnchor, openAnchor);
      vaultFeatureRequest = CasinoApp.instance.features.Request<VaultFeature>(OnVaultFeatureLoaded, false);
    }

    public override void OnDestroy() {
      vaultFeatureRequest.Cancel();
      if (vaultFeature != null) {
        vaultFeature.OnStatusUpdated -= OnStatusUpdated;
      }
      base.OnDestroy();
    }

    protected override PopupDisplayedEventArgs OnDisplayed() {
      return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed() {
      return PopupDismissedEventArgs.EmptyInstance;
    }

    private void OnVaultFeatureLoaded(VaultFeature feature) {
      vaultFeature = feature;
      vaultFeature.OnStatusUpdated += OnStatusUpdated;
      vaultFeature.RefreshStatus(false, false);
    }

    private void OnStatusUpdated() {
      if (isClaiming) {
        isClaiming = false;
        vaultAnimation.PlayAnimation();
      }
      VaultPurchaseDetails details = vaultFeature.purchaseDetails;
      string key = string.Format(StatusLocKeyFormat, vaultFeature.currentState);
      statusLabel.text = key.ZLocalize(StringFormatUtility.FormatLongForDollarCurrency(details.dailyChips), details.days, vaultFeature.daysLeft);
    }

    public void OnVaultButtonClick() {
      if (vaultFeature == null || isClaiming) {
        return;
      }

      if (vaultFeature.currentState == VaultFeature.State.CanClaim) {
        isClaiming = true;
        vaultFeature.RefreshStatus(true, false);
      } else if (vaultFeature.currentState != VaultFeature.State.Refilling) {
        Dismiss();
        Dictionary<string, object> data = new Dictionary<string, object> { { "destinationRequestor", "vault" } };
        PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(data));
      }
    }

    public void OnCloseClick() {
      Dismiss();
    }
  }
}
