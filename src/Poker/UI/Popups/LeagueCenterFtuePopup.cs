/*
 * Three-page first-time tutorial for the league center, moved through by a single Next/Close
 * button. On display it fills every label from localization keys and subscribes two handlers to
 * the centering component's finish event: one sets the button text and the other tracks a page
 * view. OnDismissed unsubscribes both. AdvanceCells tracks the click and then moves from cell 1 to
 * 2 to 3. On the last page it marks the tutorial as seen, both on the server and in the local
 * league model, and dismisses the popup.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.UI.Popups {
  public class LeagueCenterFtuePopup : Popup {

    public static string Name = "LeagueCenterFTUE";

    /// <summary>
    /// Holds only the latest "seen" request; MarkFtueAsSeen cancels any earlier one before sending
    /// a new one.
    /// </summary>
    private AjaxRequest showFTUERequest;

    #region Cells

    [SerializeField]
    [RequireField]
    private UICenterOnChild uiCenter;

    [SerializeField]
    [Header("Cells")]
    [RequireField]
    private GameObject ftueCell1;

    [SerializeField]
    [RequireField]
    private GameObject ftueCell2;

    [SerializeField]
    [RequireField]
    private GameObject ftueCell3;

    #endregion

    #region Labels

    [SerializeField]
    [Header("Labels")]
    [RequireField]
    private UILabel welcomeTitle;

    [SerializeField]
    [RequireField]
    private UILabel welcomeLabel;
	[SerializeField]
    [RequireField]
    private UILabel mechanicsTitle;

    [SerializeField]
    [RequireField]
    private UILabel mechanicsLabel;
	
	[SerializeField]
    [RequireField]
    private UILabel instantPromotionTitle;

    [SerializeField]
    [RequireField]
    private UILabel instantPromotionLabel;

    [SerializeField]
    [RequireField]
    private UILabel buttonLabel;
    
    /// <summary>
    /// Tracking phylum for each page, plus the class sent with button clicks.
    /// </summary>
    private string leagueCenterFtuePage1 = "ftue_page1";
    private string leagueCenterFtuePage2 = "ftue_page2";
    private string leagueCenterFtuePage3 = "ftue_page3";
    private string leagueCenterFtueNext = "next";

    [SerializeField]
    private string leagueCenterFtueWelcomeTitleKey = "leaguesv2.ftue.leaguecenter.welcome.title";
    [SerializeField]
    private string leagueCenterFtueWelcomeLabelKey = "leaguesv2.ftue.leaguecenter.welcome.label";
	
	[SerializeField]
    private string leagueCenterFtueMechanicsTitleKey = "leaguesv2.ftue.leaguecenter.mechanics.title";
    [SerializeField]
    private string leagueCenterFtueMechanicsLabeleKey = "leaguesv2.ftue.leaguecenter.mechanics.label";
	
	[SerializeField]
    private string leagueCenterFtueInstantPromotionTitleKey = "leaguesv2.ftue.leaguecenter.instantpromotion.title";
    [SerializeField]
    private string leagueCenterFtueInstantPromotionLabelKey = "leaguesv2.ftue.leaguecenter.instantpromotion.label";

    [SerializeField]
    private string leagueCenterFtueButtonNextKey = "leaguesv2.ftue.leaguecenter.nextButton.next";
    [SerializeField]
    private string leagueCenterFtueButtonCloseKey = "leaugesv2.ftue.leaguecenter.nextButton.close";
    #endregion

    #region Popup Overrides
    protected override PopupDisplayedEventArgs OnDisplayed() {
      welcomeTitle.text = leagueCenterFtueWelcomeTitleKey.ZLocalize();
      welcomeLabel.text = leagueCenterFtueWelcomeLabelKey.ZLocalize();
      mechanicsTitle.text = leagueCenterFtueMechanicsTitleKey.ZLocalize();
      mechanicsLabel.text = leagueCenterFtueMechanicsLabeleKey.ZLocalize();
      instantPromotionTitle.text = leagueCenterFtueInstantPromotionTitleKey.ZLocalize();
      instantPromotionLabel.text = leagueCenterFtueInstantPromotionLabelKey.ZLocalize();
      buttonLabel.text = leagueCenterFtueButtonNextKey.ZLocalize();
      // Both handlers run each time the centering component finishes moving to a cell, so the
      // label and the page-view event follow swipes as well as button presses.
      uiCenter.onFinished += UpdateButtonLabel;
      uiCenter.onFinished += TrackFtuePageView;
      return PopupDisplayedEventArgs.EmptyInstance;
    }

    /// <summary>
    /// Unsubscribes the two handlers added in OnDisplayed.
    /// </summary>
    protected override PopupDismissedEventArgs OnDismissed() {
      uiCenter.onFinished -= UpdateButtonLabel;
      uiCenter.onFinished -= TrackFtuePageView;
      return PopupDismissedEventArgs.EmptyInstance;
    }
    #endregion
    #region Private
    /// <summary>
    /// Sends SetLeaguesCenterFTUE(false) and clears the model's showLeagueCenterFTUE flag right
    /// away, without waiting for the reply.
    /// </summary>
    private void MarkFtueAsSeen() {
      if(showFTUERequest != null) {
        showFTUERequest.Cancel();
      }
      showFTUERequest = new SetLeaguesCenterFTUE(false);
      showFTUERequest.Send(ValidateShowFTUEResponse, HandleShowFTUESuccess, HandleShowFTUEFailure);
      // Hacky - Optimistically update the feature. 
      LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if(leaguesV2Feature == null) {
        Log.instance.Error("LeagueCenterFtuePopup: MarkFtueAsSeen called without a loaded LeaguesFeature");
        return;
      }
      // If the feature is not cached, the request has still been sent, but the local flag is left
      // unchanged.
      leaguesV2Feature.model.showLeagueCenterFTUE = false;
    }
    
    /// <summary>
    /// Rejects only a null response; any non-null response goes on to the success handler.
    /// </summary>
    private bool ValidateShowFTUEResponse(AjaxResponse response) {
      if(response == null) {
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// On success, the feature's UpdateLeagueCenterFTUEFlag is called.
    /// </summary>
    private void HandleShowFTUESuccess(AjaxResponse response) {
      LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if(leaguesV2Feature == null) {
        Log.instance.Error("LeagueCenterFtuePopup: HandleShowFTUESuccess called without a loaded LeaguesFeature");
        return;
      }
      leaguesV2Feature.UpdateLeagueCenterFTUEFlag();
    }
    
    /// <summary>
    /// A failed request is only logged, and the local flag cleared in MarkFtueAsSeen stays false.
    /// </summary>
    private void HandleShowFTUEFailure(AjaxResponse response) {
      Log.instance.Error("Error: LeagueCenterFtuePopup unsuccessfully requested ShowFTUE");
      // Eat it.
    }

    /// <summary>
    /// The click is tracked against the page that is centered before the move.
    /// </summary>
    public void AdvanceCells() {
      TrackFtueButtonClick();
      // Matches the centered object by reference to the three cells.
      if(uiCenter.centeredObject == ftueCell1) {
        uiCenter.CenterOn(ftueCell2.transform);
      } else if(uiCenter.centeredObject == ftueCell2) {
        uiCenter.CenterOn(ftueCell3.transform);
        buttonLabel.text = leagueCenterFtueButtonCloseKey.ZLocalize();
      } else {
        // Any centered object other than cells 1 and 2, including cell 3 or none, ends the
        // tutorial.
        MarkFtueAsSeen();
        Dismiss();
      }
    }
    
    /// <summary>
    /// Shows the close text on cell 3 and the next text on every other cell.
    /// </summary>
    private void UpdateButtonLabel() {
      GameObject centeredObject = uiCenter.centeredObject;
      if(centeredObject == ftueCell3) {
        buttonLabel.text = leagueCenterFtueButtonCloseKey.ZLocalize();
      } else {
        buttonLabel.text = leagueCenterFtueButtonNextKey.ZLocalize();
      }
    }

    /// <summary>
    /// Returns null for any object that is not one of the three cells, and that null is then sent
    /// as the phylum.
    /// </summary>
    private string GetZTrackPhylum(GameObject centeredObject) {
      if(centeredObject == ftueCell1) {
        return leagueCenterFtuePage1;
      } else if(centeredObject == ftueCell2) {
        return leagueCenterFtuePage2;
      } else if(centeredObject == ftueCell3) {
        return leagueCenterFtuePage3;
      }
      return null;
    }
    
    /// <summary>
    /// A missing league feature is logged, but the view is still reported with a null family.
    /// </summary>
    private void TrackFtuePageView() {
      GameObject centeredObject = uiCenter.centeredObject;
      string zTrackPhylum = GetZTrackPhylum(centeredObject);
      LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if(leaguesV2Feature == null) {
        Log.instance.Error("LeagueCenterFtuePopup: TrackFtueStat called without a loaded LeaguesFeature");
      }
      ZTrackReport zReport = new ZTrackReport();
      zReport.Counter(ZTrackConst.Counter.leaguesv2);
      zReport.KingdomStrict(ZTrackConst.Kingdom.lobby);
      zReport.Phylum(zTrackPhylum);
      zReport.FamilyStrict(leaguesV2Feature == null ? null : leaguesV2Feature.model.currentTierIndex.ToString());
      zReport.Genus(ZTrackConst.Genus.view);
      zReport.Report();
    }
    
    /// <summary>
    /// Reports the button click with the "next" class on every page, including the last page where
    /// the button closes the popup.
    /// </summary>
    private void TrackFtueButtonClick() {
      string zTrackPhylum = GetZTrackPhylum(uiCenter.centeredObject);
      LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      if(leaguesV2Feature == null) {
        Log.instance.Error("LeagueCenterFtuePopup: TrackFtueStat called without a loaded LeaguesFeature");
      }
      ZTrackReport zReport = new ZTrackReport();
      zReport.Counter(ZTrackConst.Counter.leaguesv2);
      zReport.KingdomStrict(ZTrackConst.Kingdom.lobby);
      zReport.Phylum(zTrackPhylum);
      zReport.Class(leagueCenterFtueNext);
      zReport.FamilyStrict(leaguesV2Feature == null ? null : leaguesV2Feature.model.currentTierIndex.ToString());
      zReport.Genus(ZTrackConst.Genus.click);
      zReport.Report();
    }
    #endregion
  }
}
