using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

/// <summary>
/// # LeaguesSweepstakesRulesView.cs
/// A class that displays the barebones leagues sweepstakes rules screen
/// </summary>
namespace Wellezo.Poker.Unity.Leagues {
  /// <summary>
  /// Requests and shows the sweepstakes rules text for either the current season or the previous
  /// one. View and button clicks are tracked through ZTrack.
  /// </summary>
  public class LeaguesSweepstakesRulesView : Behavior {
    /// <summary>
    /// Reference to the ui text list to show rules with
    /// </summary>
    public UITextList rulesText;

    /// <summary>
    /// Reference to the spinner to turn off when rules are downloaded
    /// </summary>
    public GameObject loadingSpinnerRoot;

    /// <summary>
    /// Whether the rules text we're requesting is for the most recent completed season, as opposed to the current one
    /// </summary>
    public bool isForPreviousSeason;

    /// <summary>
    /// The id of the season whose rules we requested
    /// </summary>
    private int requestedSeasonId;
    
    /// <summary>
    /// Called by Unity when this script starts
    /// </summary>
    private void Start() {
      AssertTrue(this.rulesText != null, "this.rulesText was null", "Leagues");

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature == null) {
        Log.instance.Error("Leagues feature failed to load in LeaguesSweepstakesRulesView");
      }
      else {
        // The previous-season id is only used when the FTUE is not showing. Otherwise the request
        // falls back to the current season.
        if(this.isForPreviousSeason && !leaguesFeature.showFtue) {
          requestedSeasonId = leaguesFeature.seasonPerformanceId;
        }
        else if(leaguesFeature.season != null) {
          requestedSeasonId = leaguesFeature.season.seasonNumber;
        }
        else {
          Log.instance.Error("LeaguesSweepstakesRulesView: tried to get sweepstakes rules for the current season, but there is no current season");
          // Returning here skips both the request and the view stat, so requestedSeasonId stays 0.
          return;
        }

        leaguesFeature.RequestSweepstakesRulesText(requestedSeasonId, SweepstakesRulesTextUpdated);

        TrackRulesStat(string.Empty, "view");
      }
    }

    /// <summary>
    /// Called by Unity when this script is destroyed
    /// </summary>
    private void OnDestroy() {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature != null) {
        // Removes the pending callback so text arriving after destruction does not write to a
        // destroyed label. It uses the same id that was requested.
        leaguesFeature.RemoveSweepstakesRulesRequest(this.requestedSeasonId, this.SweepstakesRulesTextUpdated);
      }
    }

    /// <summary>
    /// Called when the back button is pressed
    /// </summary>
    public void BackButtonPressed() {
      TrackRulesStat("back", "click");
    }

    /// <summary>
    /// Called when the x button is pressed
    /// </summary>
    public void CloseButtonPressed() {
      TrackRulesStat("x_out", "click");
    }

    /// <summary>
    /// Called when the rules text is updated so the text ui can be updated
    /// </summary>
    /// <param name="text"></param>
    private void SweepstakesRulesTextUpdated(string text) {
      if(string.IsNullOrEmpty(text)) {
        Log.instance.Error("LeaguesSweepstakesRulesView: Got no sweepstakes rules back for seasonId={0}", this.requestedSeasonId);
        return;
      }

      // Each newline-separated line becomes its own entry in the text list. Empty lines are kept
      // as blank entries.
      string[] delimitedText = text.Split('\n');
      foreach(string rule in delimitedText) {
        this.rulesText.Add(rule);
      }

      // The spinner is optional. An empty or missing text leaves it spinning, because of the early
      // return above.
      if(this.loadingSpinnerRoot != null) {
        this.loadingSpinnerRoot.SetActive(false);
      }
    }

    /// <summary>
    /// Appends a ztrack call with the appropriate data about this class' current state
    /// </summary>
    /// <param name="className">The ztrack class to attach to the stat request</param>
    /// <param name="genus">The genus to attach to the stat request</param>
    private void TrackRulesStat(string className, string genus) {
      bool ztrackError = false;

      string mode = null;
      // Only the lobby and table screens map to a mode. On any other screen the stat is reported
      // as a failed call instead of counted.
      string parentScreenName = ScreenManager.instance.GetCurrentScreen();
      if(parentScreenName == "LobbyScreen") {
        mode = "lobby";
      }
      else if(ScreenManager.instance.AtTableScreen()) {
        mode = "table";
      }
      else {
        ztrackError = true;
      }

      string family = null;
      LeaguesFeature feature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(feature != null) {
        family = feature.tierAsZtrackFamily;
      }
      else {
        ztrackError = true;
      }

      string type = "sweepstakes_rules";
      string zid = "leagues";
      string zsid = "1";
      if(ztrackError) {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(zid, zsid, mode, type, className, family, genus, null);
      }
      else {
        ZTrackPhpWrapper.instance.AppendCounter(zid, zsid, mode, type, className, family, genus, null);
      }
    }
  }
}
