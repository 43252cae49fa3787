/*
 * Drives a settings toggle for leagues opt-in. The toggle is synced from the feature model once
 * the feature loads, and only then starts listening for changes. Turning it on opts in at once.
 * Turning it off opens a confirm/cancel popup, where confirm opts out and cancel or close flips
 * the toggle back. Every path sends analytics events tagged with the current tier index.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.Unity.LeaguesV2
{
  public class LeaguesV2OptInOut : Behavior 
  {
    public const string ConfirmationPopupTitleLocalizationKey = "league.option.confirm.title";
    public const string ConfirmationPopupBodyLocalizationKey = "league.option.confirm.body";
    public const string ConfirmationPopupConfirmLocalizationKey = "league.option.confirm.confirmButton";
    public const string ConfirmationPopupCancelLocalizationKey = "league.option.confirm.cancelButton";

    [SerializeField, RequireField]
    public UIToggle toggle;

    /// <summary>
    /// Set just before the toggle is flipped back by code, and cleared by the next UpdateOptInOut
    /// call, which it turns into a no-op.
    /// </summary>
    private bool resettingToggleState = false;

    /// <summary>
    /// Starts as an empty cancelable so OnDestroy can call Cancel even if Start never ran.
    /// </summary>
    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    public void Start()
    {
      leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesV2Feature>(OnFeatureInitialized);
    }

    public void OnDestroy()
    {
      leaguesFeatureRequest.Cancel();
      EventDelegate.Remove(toggle.onChange, OnToggleChange);
    }

    private void OnFeatureInitialized(LeaguesV2Feature leaguesFeature)
    {
      // Setup initial button state
      toggle.value = leaguesFeature.model.optStatus;
      // The listener is attached after the initial value is set, so syncing from the model neither
      // opens the popup nor sends tracking.
      EventDelegate.Add(toggle.onChange, OnToggleChange);
    }

    private void OnToggleChange()
    {
      // Checked after the change has already happened, so false means the player has just unticked
      // it.
      if (toggle.value == false)
      {
        /// Active to Opt Out
        /// Show the confirmation popup
        Singleton<PopupFactory>.instance.CreateTwoButtonPopup(ConfirmationPopupTitleLocalizationKey.ZLocalize(),
                                                              ConfirmationPopupBodyLocalizationKey.ZLocalize(),
                                                              ConfirmationPopupConfirmLocalizationKey.ZLocalize(),
                                                              ConfirmationPopupCancelLocalizationKey.ZLocalize(),
                                                              delegate(GameObject popupObj) {
                                                                Behavior.AssertTrue(popupObj != null, "Requested TwoButtonPopup but null was returned", 
                                                                                    "LeaguesV2", "OptInOut", "popup");
                                                                var twoBtnPopup = popupObj.GetComponent<TwoButtonPopup>();
                                                                Behavior.AssertTrue(twoBtnPopup != null, "Failed to get TwoButtonPopup component on popupObj",
                                                                                    "LeaguesV2", "OptInOut", "popup");
                                                                // Left is confirm and right is cancel, and the close
                                                                // control is handled like a cancel; each one reports
                                                                // its own tracking class.
                                                                twoBtnPopup.leftButtonClicked += ConfirmationButtonClicked;
                                                                twoBtnPopup.rightButtonClicked += CancelButtonClicked;
                                                                twoBtnPopup.cancelClicked += CloseButtonClicked;
                                                                // The view is reported once the popup exists, not
                                                                // when it is requested.
                                                                TrackConfirmationPopoupView();
                                                              });
      }
      else
      {
        // Opt In
        UpdateOptInOut();
      }
    }

    private void CloseButtonClicked()
    {
      TrackConfirmationPopoupClick(ZTrackConst.Class.close);
      ResetToggleChange();
    }

    private void ConfirmationButtonClicked()
    {
      TrackConfirmationPopoupClick(ZTrackConst.Class.confirm);
      // toggle.value is still false here, so this opts out and reports opt_out.
      UpdateOptInOut();
    }

    private void CancelButtonClicked()
    {
      TrackConfirmationPopoupClick(ZTrackConst.Class.cancel);
      ResetToggleChange();
    }

    /// <summary>
    /// Applies the toggle's current value to the feature and tracks it, unless a reset by code is
    /// in progress. For example, after a cancel, ResetToggleChange sets the flag and restores true;
    /// if setting the value raises onChange, OnToggleChange routes the true value here, the flag is
    /// cleared, and nothing is applied or tracked.
    /// </summary>
    private void UpdateOptInOut()
    {
      // This is a bit awkward.. there seems to be no way to prevent a 'click/touch' on the checkbox 
      // itself from manipulating its 'value', but now requires external manipulation for us to exercise
      // control over the dialog.... boooo
      if (resettingToggleState)
      {
        resettingToggleState = false;
        return;
      }

      var leagusFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      // Without a cached feature the opt change is skipped, but the tracking below still runs.
      if (leagusFeature != null)
      {
        leagusFeature.OptInOut(toggle.value);
      }
      TrackLeaguesOptInOut(toggle.value);
    }

    private void ResetToggleChange()
    {
      resettingToggleState = true;
      // Flips back to the value from before the click, which for this popup is true.
      toggle.value = !toggle.value;
    }

    /// <summary>
    /// Reports under the player counter, unlike the other reports here, which use leaguesv2. A
    /// missing feature is logged and the report is sent with a null family.
    /// </summary>
    public void TrackLeaguesOptInOut(bool optAction)
    {
      var genus = optAction ? ZTrackConst.Genus.opt_in : ZTrackConst.Genus.opt_out;
      var leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if (leaguesFeature == null)
      {
        Log.instance.Error("LeaguesV2OptInOut: TrackLeaguesOptInOut called without a loaded LeaguesFeature");
      }

      ZTrackReport report = new ZTrackReport();
      report.Counter(ZTrackConst.Counter.player);
      report.Kingdom(ZTrackConst.Kingdom.settings);
      report.Phylum(ZTrackConst.Counter.leagues);
      report.Class(ZTrackConst.Class.toggle);
      report.Genus(genus);
      report.FamilyStrict(leaguesFeature == null 
                          ? null 
                          : leaguesFeature.model.currentTierIndex.ToString());
      report.Report();
    }

    /// <summary>
    /// Reports that the confirmation popup was shown. The tier index goes in the family field, or
    /// null when no feature is loaded.
    /// </summary>
    public void TrackConfirmationPopoupView()
    {
      var leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if (leaguesFeature == null)
      {
        Log.instance.Error("LeaguesV2OptInOut: TrackConfirmationPopupView called without a loaded LeaguesFeature");
      }

      ZTrackReport report = new ZTrackReport();
      report.Counter(ZTrackConst.Counter.leaguesv2);
      report.Kingdom(ZTrackConst.Kingdom.settings);
      report.Phylum(ZTrackConst.Phylum.opt_out_confirmation_popup);
      report.FamilyStrict(leaguesFeature == null 
                          ? null 
                          : leaguesFeature.model.currentTierIndex.ToString());
      report.Genus(ZTrackConst.Genus.view);
      report.Report();
    }

    /// <summary>
    /// statClass tells which popup control was used: confirm, cancel or close.
    /// </summary>
    public void TrackConfirmationPopoupClick(ZTrackConst.Class statClass)
    {
      var leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if (leaguesFeature == null)
      {
        Log.instance.Error("LeaguesV2OptInOut: TrackConfirmationPopupView called without a loaded LeaguesFeature");
      }

      ZTrackReport report = new ZTrackReport();
      report.Counter(ZTrackConst.Counter.leaguesv2);
      report.Kingdom(ZTrackConst.Kingdom.settings);
      report.Phylum(ZTrackConst.Phylum.opt_out_confirmation_popup);
      report.Class(statClass);
      report.FamilyStrict(leaguesFeature == null 
                          ? null 
                          : leaguesFeature.model.currentTierIndex.ToString());
      report.Genus(ZTrackConst.Genus.click);
      report.Report();
    }
  }
}
