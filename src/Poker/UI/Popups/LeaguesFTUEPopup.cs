/*
 * Shows the Leagues intro popup and fills it with the current season's sweepstakes fine print and
 * prize images. Awake checks the serialized references and requests the Leagues feature; its
 * success or failure callback records a tracking counter, and invalid data or failure ends the
 * popup through KillPopup. Prize image callbacks arrive asynchronously and fill
 * normalPrizeTextures through the shared prizeImagesLoaded counter. The PlayMaker FSM on the same
 * GameObject gets a private event on display. OnDestroy cancels the pending feature request and
 * removes this popup's asset handlers.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.UI.Popups {
  public class LeaguesFTUEPopup : Popup {
    public const string LeaguesNewFtueFlowKey = "feature.UnifiedClient.LeaguesNewMobileFtueFlow";
    public const string LobbyFTUECompleteKey = "lobbyftue.currentphase";
    /// <summary>
    /// OnLeaguesFeatureInitialized writes these per-user keys, resetting progress to phase 0 and
    /// completion to false.
    /// </summary>
    public const string LeaguesIsCompleteKey = "leaguesftue.iscomplete";
    public const string LeaguesProgressKey = "leaguesftue.currentphase";
    public const string LeaguesSeasonKey = "leaguesftue.currentseason";
    public static string LeaguesFTUEPopupChannel = "LeaguesFTUEPopup";

    public UITexture grandPrizeTexture;
    public UITexture[] normalPrizeTextures;
    public UILabel finePrintLabel;
    public UILabel subheadingLabel;
    /// <summary>
    /// Index of the next normal prize slot to fill. It advances only when a texture is assigned, so
    /// images fill slots in arrival order: if prize 1's image arrives before prize 0's, it takes
    /// slot 0.
    /// </summary>
    private int prizeImagesLoaded;

    [SerializeField]
    private UISprite leaguesLogo;

    private const string LeaguesPublicOnFTUEFinishedEvent = "LeaguesFTUEFinished";
    private const string LeaguesPrivateOnDisplayedFSMEvent = "popupDisplayed";

    /// <summary>
    /// Starts as EmptyCancelable so OnDestroy can call Cancel even when Awake never stored a real
    /// request.
    /// </summary>
    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    private void Awake() {
      Behavior.AssertTrue(grandPrizeTexture != null, "LeaguesFTUEPopup: Grand Prize Texture Not Set");
      Behavior.AssertTrue(normalPrizeTextures.Length > 0, "LeaguesFTUEPopup: No Normal Prize Textures Set");
      Behavior.AssertTrue(finePrintLabel != null, "LeaguesFTUEPopup: Fine Print Label Not Set");
      Behavior.AssertTrue(subheadingLabel != null, "LeaguesFTUEPopup: Subheading Label Not Set");

      foreach (UITexture t in normalPrizeTextures) {
        Behavior.AssertTrue(t != null, "LeaguesFTUEPopup: Normal Prize Texture is set to null");
      }

      this.fsm = gameObject.GetComponent<PlayMakerFSM>();
      this.prizeImagesLoaded = 0;
      // Stays hidden until the fine print is found further down.
      this.subheadingLabel.enabled = false;
      this.leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(OnLeaguesFeatureInitialized, OnLeaguesFeatureFailed, false);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      this.leaguesFeatureRequest.Cancel();

      if (BehaviorSingleton<AssetManager>.IsInstanceValid()) {
        AssetManager.instance.RemoveRequestHandlersForObject(this);
      }
    }

    private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature) {
      this.TrackFtueStat();

      // Hidden up front and shown again only on the no-season and no-sweepstakes paths, which keep
      // the popup open with the logo instead of prizes.
      this.leaguesLogo.enabled = false;

      if (leaguesFeature.currentUserStatus == LeaguesFeature.UserStatus.UserOptedOut) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: User opted out of Leagues, popup should not show");
        this.KillPopup();
        return;
      }

      // The reset runs before the season checks, so the FTUE restarts at phase 0 even when no
      // sweepstakes are shown.
      LocalStorage.instance.SetIntForUser(LeaguesProgressKey, 0);
      LocalStorage.instance.SetBoolForUser(LeaguesIsCompleteKey, false);

      LeaguesSeasonData currentSeason = leaguesFeature.season;
      if (currentSeason == null) {
        this.leaguesLogo.enabled = true;
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "Warning: LeaguesFeature has no season data");
        return;
      }

      if (!currentSeason.hasSweepstakes) {
        this.leaguesLogo.enabled = true;
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "No sweepstakes active");
        return;
      }

      // Set Text
      this.finePrintLabel.text = leaguesFeature.legalFinePrintBySeasonId.GetString(currentSeason.seasonNumber.ToString(), string.Empty);

      if (this.finePrintLabel.text == string.Empty) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: LeaguesFeature is missing legal text for LeaguesFTUEPopup");
        this.KillPopup();
        return;
      }

      this.subheadingLabel.enabled = true;

      List<LeaguesSeasonData.PrizeData> sweepstakesPrizes = currentSeason.sweepstakesPrizes;

      // Returns only when both the list and the grand prize are absent. The popup then stays open
      // with fine print and subheading but no images.
      if ((sweepstakesPrizes == null || sweepstakesPrizes.Count == 0) && (currentSeason.sweepstakesGrandPrize == null)) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: LeaguesSeasonData is missing sweepstakes prize information");
        return;
      }

      // Load Grand Prize Image
      if (currentSeason.sweepstakesGrandPrize != null) {
        AssetManager.instance.LoadExternalAsset<Texture2D>(this, currentSeason.sweepstakesGrandPrize.imageUrl, this.GrandPrizeLoaded, DefaultCacheStrategy.Name);
      }

      // Requests at most one image per slot and stops at the first null or missing prize. Five
      // prizes with three slots load three, and a null at index 1 loads only index 0.
      int count = this.normalPrizeTextures.Length;
      for (int i = 0; i < count; i++) {
        if (sweepstakesPrizes == null || i >= sweepstakesPrizes.Count || sweepstakesPrizes[i] == null) {
          // No more Prizes to load, just leave early
          break;
        }

        AssetManager.instance.LoadExternalAsset<Texture2D>(this, sweepstakesPrizes[i].imageUrl, this.SweepstakesPrizeLoaded, DefaultCacheStrategy.Name);
      }
    }

    private void OnLeaguesFeatureFailed() {
      this.TrackFtueStat();

      this.leaguesLogo.enabled = false;

      Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: Unable to get a reference to the leagues feature");
      this.KillPopup();
    }

    private void KillPopup() {
      // The broadcast reaches every FSM, not just this popup's, so flows waiting on the FTUE
      // finishing can continue after an early exit.
      PlayMakerFSM.BroadcastEvent(LeaguesPublicOnFTUEFinishedEvent);
      this.Dismiss();
    }

    // Callbacks

    private void GrandPrizeLoaded(string assetPath, Object asset) {
      if (this.grandPrizeTexture == null) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: GrandPrizeTexture is null for GrandPrizeLoaded callback");
        return;
      }

      SetTextureFromAsset(this.grandPrizeTexture, assetPath, asset);
    }

    private void SweepstakesPrizeLoaded(string assetPath, Object asset) {
      // Drops successful loads beyond the number of slots.
      if (prizeImagesLoaded >= this.normalPrizeTextures.Length) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: Retrieved more Sweepstakes Prize Images than normal prize textures");
        return;
      }
      if (this.normalPrizeTextures[prizeImagesLoaded] == null) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: There is a null UITexture for normalPrizeTextures at index={0}", prizeImagesLoaded);
        return;
      }

      // On failure the counter stays put, so the next image that arrives reuses this slot.
      if (SetTextureFromAsset(this.normalPrizeTextures[prizeImagesLoaded], assetPath, asset)) {
        prizeImagesLoaded++;
      }
    }

    /// <summary>
    /// Returns false, logging the path, when the asset is not a Texture2D, null included; the
    /// target is left unchanged.
    /// </summary>
    private bool SetTextureFromAsset(UITexture targetTexture, string assetPath, Object asset) {
      Texture2D texture = asset as Texture2D;

      if (texture == null) {
        Singleton<Log>.instance.Channel(LeaguesFTUEPopupChannel, "ERROR: Unable to load prize image from url={0}", assetPath);
        return false;
      }

      targetTexture.mainTexture = texture;

      return true;
    }

    /// <summary>
    /// Called from both feature callbacks, so the view is counted once per feature result. The
    /// kingdom comes from the screen: lobby or table. Any other screen, or no cached Leagues
    /// feature, sends the same fields to FailedToMakeZTrackCall with a null kingdom or feature
    /// state instead of appending the counter.
    /// </summary>
    private void TrackFtueStat() {
      bool didErrorOccur = false;
      string ztrackKingdom = null;
      string currentScreen = ScreenManager.instance.GetCurrentScreen();
      if (currentScreen == "LobbyScreen") {
        ztrackKingdom = ZTrackConst.Kingdom.lobby.ToString();
      } else if (ScreenManager.instance.AtTableScreen()) {
        ztrackKingdom = ZTrackConst.Kingdom.table.ToString();
      } else {
        didErrorOccur = true;
      }

      string ztrackFeatureState = null;
      LeaguesFeature cachedLeaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if (cachedLeaguesFeature != null) {
        ztrackFeatureState = cachedLeaguesFeature.tierAsZtrackFamily;
      } else {
        didErrorOccur = true;
      }

      string phylumString = ZTrackConst.Phylum.ftue.ToString();
      string counterString = ZTrackConst.Counter.leagues.ToString();
      string itemString = "1";
      string classString = ZTrackConst.Class.intro.ToString();
      string genusString = ZTrackConst.Genus.view.ToString();

      if (didErrorOccur) {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(counterString, itemString, ztrackKingdom, phylumString, classString, ztrackFeatureState, genusString);
      } else {
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counterString, itemString, ztrackKingdom, phylumString, classString, ztrackFeatureState, genusString);
      }
    }

    protected override PopupDisplayedEventArgs OnDisplayed() {
      // Sent only to this popup's own FSM, unlike the broadcast in KillPopup.
      this.fsm.Fsm.Event(LeaguesPrivateOnDisplayedFSMEvent);
      return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed() {
      return PopupDismissedEventArgs.EmptyInstance;
    }

    public void ResetFtueBlocker(string blockerName) {
      // On the next frame, finds the first FSM GameObject variable named blockerName and turns its
      // object off and back on, so Unity's disable and enable callbacks run again for it. When no
      // variable matches, nothing happens.
      CasinoUtility.InvokeOnNextFrame(this, delegate() {
        FsmGameObject[] gameObjects = this.fsm.Fsm.Variables.GameObjectVariables;

        foreach (FsmGameObject fsmGameObject in gameObjects) {
          if (fsmGameObject.Name == blockerName) {
            fsmGameObject.Value.SetActive(false);
            fsmGameObject.Value.SetActive(true);

            return;
          }
        }
      });    
    }
  }
}
