/*
 * Keeps a UIToggle in step with the user's leagues participation and sends opt-in and opt-out
 * changes to LeaguesFeature. Start requests the feature, and its callback sets the toggle before
 * subscribing OnToggleChange. Turning the toggle off opens a confirmation popup: confirm sends the
 * opt-out, while cancel and close flip the toggle back under the resettingToggleState flag, so the
 * revert sends nothing and records no opt_in stat. Each user step is counted through
 * TrackLeaguesOptOutStat.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using ZTrackPhpWrapper = Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
  [RequireComponent(typeof(UIToggle))]
  public class LeaguesOptInOut : Behavior
  {
    public UIToggle toggle;
    /// <summary>
    /// Set only by ResetToggleChange and cleared only in UpdateOptInOut; while true, the next
    /// true-branch pass of OnToggleChange counts as the revert of a cancelled opt-out rather than a
    /// user opt-in.
    /// </summary>
    private bool resettingToggleState = false;
    /// <summary>
    /// Starts as the empty cancelable so OnDestroy can call Cancel even if Start never ran.
    /// </summary>
    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    public void Awake()
    {
      AssertTrue(this.toggle != null, "this.toggle was null", "Leagues", "OptInOut");
    }

    public void Start()
    {
      this.leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(this.OnFeatureInitialized, false);
    }

    public void OnDestroy()
    {
      // Cancelling the pending request keeps OnFeatureInitialized from running on a destroyed
      // component, and removing the handler stops the toggle from calling back into it.
      this.leaguesFeatureRequest.Cancel();
      
      if (this.toggle != null)
      {
        EventDelegate.Remove(this.toggle.onChange, OnToggleChange);
      }
    }

    private void OnFeatureInitialized(LeaguesFeature leaguesFeature)
    {
      LeaguesFeature.UserStatus userStatus = leaguesFeature.currentUserStatus;

      // The toggle is on for every status except UserOptedOut; it is set before OnToggleChange is
      // added, so this first value is not handled as a user change.
      this.toggle.value = (userStatus != LeaguesFeature.UserStatus.UserOptedOut);

      EventDelegate.Add(this.toggle.onChange, OnToggleChange);
    }

    private void OnToggleChange()
    {
      if (!this.toggle.value)
      { // They don't want to participate anymore. Ask for confirmation.
        TrackLeaguesOptOutStat("settings", "opt_out");

        // Nothing is sent here: the left button confirms, and the right button and the close
        // control both cancel, so only ConfirmationButtonClicked reaches UpdateOptInOut.
        Singleton<PopupFactory>.instance.CreateTwoButtonPopup(
          "league.option.confirm.title".ZLocalize(),
          "league.option.confirm.body".ZLocalize(),
          "league.option.confirm.confirmButton".ZLocalize(),
          "league.option.confirm.cancelButton".ZLocalize(),
          (GameObject popupObj) =>
          {
            AssertTrue(popupObj != null, "Requested TwoButtonPopup but null was returned", "Leagues", "OptInOut", "popup");
            TwoButtonPopup popup = popupObj.GetComponent<TwoButtonPopup>();
            AssertTrue(popup != null, "Failed to get TwoButtonPopup component on popupObj", "Leagues", "OptInOut", "popup");
            popup.leftButtonClicked += ConfirmationButtonClicked;
            popup.rightButtonClicked += CancelButtonClicked;
            popup.cancelClicked += CloseButtonClicked;
          });
      }
      else
      {
        // A set flag means ResetToggleChange switched the toggle back, so no opt_in stat is
        // recorded and UpdateOptInOut only clears the flag.
        if (!this.resettingToggleState)
        {
          this.TrackLeaguesOptOutStat("settings", "opt_in");
        }

        this.UpdateOptInOut();
      }
    }

    private void CloseButtonClicked()
    {
      TrackLeaguesOptOutStat("confirmation_pop_up", "x_out");
      this.ResetToggleChange();
    }

    private void ConfirmationButtonClicked()
    {
      TrackLeaguesOptOutStat("confirmation_pop_up", "confirm");
      // The toggle is still off here, so UpdateOptInOut passes false to OptInOut.
      UpdateOptInOut();
    }

    private void CancelButtonClicked()
    {
      TrackLeaguesOptOutStat("confirmation_pop_up", "cancel");
      this.ResetToggleChange();
    }

    private void UpdateOptInOut()
    {
      if (this.resettingToggleState)
      {
        this.resettingToggleState = false;
        return;
      }

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if (leaguesFeature != null)
      {
        // true opts in and false opts out; without the cached feature the change is dropped.
        leaguesFeature.OptInOut(this.toggle.value, null);
      }
    }

    private void ResetToggleChange()
    {
      resettingToggleState = true;
      // The toggle was off when the popup opened, so this turns it back on; when that reaches
      // OnToggleChange, the true branch sees the flag.
      this.toggle.value = !(this.toggle.value);
    }

    public void TrackLeaguesOptOutStat(string kingdom, string phylum)
    {
      // Without the cached feature there is no tier, so the event goes to FailedToMakeZTrackCall;
      // otherwise, for example, ("settings", "opt_in") appends family leagues, version 1, kingdom
      // settings, phylum opt_in, an empty class, the tier and genus click.
      bool requiredDataMissing = false;
      string tier = null;
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if (leaguesFeature != null)
      {
        tier = leaguesFeature.tierAsZtrackFamily;
      }
      else
      {
        requiredDataMissing = true;
      }

      string klass = string.Empty;
      string genus = "click";

      string family = "leagues";
      string version = "1";

      if (requiredDataMissing)
      {
        Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.FailedToMakeZTrackCall(family, version, kingdom, phylum, klass, tier, genus);
        return;
      }

      Singleton<ZTrackPhpWrapper>.instance.AppendCounter(family, version, kingdom, phylum, klass, tier, genus);
    }
  }
}
