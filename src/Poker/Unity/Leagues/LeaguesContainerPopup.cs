/*
 * Popup that shows one leagues view prefab, chosen from the user's status, and swaps it whenever
 * the Leagues feature reports a status change. On Start it requests the feature and registers a
 * router destination that opens the rewards popup. Once the feature arrives, it shows the current
 * status and subscribes to status and leaderboard events. Each swap recycles the old instance,
 * shows the loading spinner and asks the prefab pool for the new one. OnViewLoaded then hands the
 * container to the view and hides the spinner. The rewards button also records a ZTrack click
 * counter.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
  public class LeaguesContainerPopup : Popup
  {
    public const string RewardsPopupDestination = "LeaguesRewardsInformation";
    public const string RewardsPopupName = "Rewards_Sweeps";

    /// <summary>
    /// Inspector mapping from a user status to a prefab name; the first entry in views with a
    /// matching status wins.
    /// </summary>
    [Serializable]
    public class LeagueUserStatusToView
    {
      public LeaguesFeature.UserStatus userStatus;
      public string prefabName;
    }

    /// <summary>
    /// Prefab used whenever the feature's new-interval flow is set, whatever the user status.
    /// </summary>
    public string startOfNewIntervalView;

    public LeagueUserStatusToView[] views;

    public Transform viewRoot;
    public GameObject loadingSpinnerRoot;
    public UILabel leaguePointsLabel;
    public GameObject leagueRewardsRoot;

    private string currentViewPrefabName;
    private GameObject currentView;

    /// <summary>
    /// Starts as the empty cancelable so OnDestroy can cancel it even if Start never made a
    /// request.
    /// </summary>
    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    public override void Start()
    {
      AssertTrue(viewRoot != null, "LeaguesContainerPopup: ViewRoot must be set");
      AssertTrue(leaguePointsLabel != null, "LeaguesContainerPopup: LeaguePointsLabel must be set");
      AssertTrue(leagueRewardsRoot != null, "LeaguesContainerPopup: LeagueProgressRoot must be set");

      base.Start();

      leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized, LeaguesFeatureFailed, false);

      PokerRouter.instance.AddDestination(RewardsPopupDestination, OnRewardsPopup);
    }

    public override void OnDestroy()
    {
      base.OnDestroy();

      leaguesFeatureRequest.Cancel();

      // The pool is touched only while its singleton is valid; RemovePrefabRequest drops the loads
      // this popup asked for, so OnViewLoaded does not fire on a destroyed popup.
      if(BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
      {
        BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
      }

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

      if (leaguesFeature != null)
      {
        leaguesFeature.UserStatusChanged -= OnNewLeagueUserStatus;
        leaguesFeature.BucketLeaderboardChanged -= OnBucketLeaderboardChanged;
      }

      PokerRouter.instance.RemoveDestination(RewardsPopupDestination);
    }

    /// <summary>
    /// currentView is cleared after recycling. The spinner stays on until the next view loads.
    /// </summary>
    public void ClearView()
    {
      if (currentView != null)
      {
        BehaviorSingleton<PrefabPoolManager>.instance.Recycle(currentView);
        currentView = null;
      }

      if (loadingSpinnerRoot != null)
      {
        loadingSpinnerRoot.SetActive(true);
      }
    }

    /// <summary>
    /// Re-runs view selection with the feature's current status, which recycles and reloads the
    /// shown view.
    /// </summary>
    public void Refresh()
    {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

      if (leaguesFeature == null)
      {
        Log.instance.Warning("LeaguesContainerPopup: Unable to refresh since there is no loaded leagues feature");
        return;
      }

      OnNewLeagueUserStatus(leaguesFeature.currentUserStatus);
    }

    protected override PopupDisplayedEventArgs OnDisplayed()
    {
      return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed()
    {
      return PopupDismissedEventArgs.EmptyInstance;
    }

    private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
    {
      // The current status is shown first, and the popup subscribes only after that, so later
      // changes swap the view.
      OnNewLeagueUserStatus(leaguesFeature.currentUserStatus);

      leaguesFeature.UserStatusChanged += OnNewLeagueUserStatus;
      leaguesFeature.BucketLeaderboardChanged += OnBucketLeaderboardChanged;
    }

    private void LeaguesFeatureFailed()
    {
      Log.instance.Error("LeaguesContainerPopup created, but there is no available leagues feature");
      Dismiss();
    }

    /// <summary>
    /// Recycles the current view, shows the rewards area unless the user opted out, updates the
    /// points label, then picks and requests the next prefab. For example, with no new interval and
    /// status UserOptedOut but no matching entry in views, rewards are hidden and the spinner stays
    /// on.
    /// </summary>
    private void OnNewLeagueUserStatus(LeaguesFeature.UserStatus userStatus)
    {
      ClearView ();

      leagueRewardsRoot.SetActive (userStatus != LeaguesFeature.UserStatus.UserOptedOut);

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature != null)
      {
        leaguePointsLabel.text = StringFormatUtility.FormatLong(leaguesFeature.seasonLeaguesPoints);
      }

      // Reset so that a status without a match cannot reuse the previous prefab name.
      currentViewPrefabName = string.Empty;

      if (leaguesFeature != null && leaguesFeature.showNewIntervalFlow)
      {
        currentViewPrefabName = startOfNewIntervalView;
      }
      else
      {
        foreach (LeagueUserStatusToView userStatusToView in views)
        {
          if (userStatusToView.userStatus == userStatus)
          {
            currentViewPrefabName = userStatusToView.prefabName;
            break;
          }
        }
      }

      // ClearView already turned the spinner on, so returning here leaves it showing.
      if (string.IsNullOrEmpty(currentViewPrefabName))
      {
        Log.instance.Channel("LeaguesFeature", "Leagues container popup has no defined view for Userstatus={0}. Defaulting to showing the loading spinner", userStatus);
        return;
      }

      BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, currentViewPrefabName, viewRoot, OnViewLoaded);
    }

    private void OnBucketLeaderboardChanged()
    {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      AssertTrue(leaguesFeature != null, "Failed to get loaded feature LeaguesFeature", new object[]{ "Leagues", "popup", "feature" } );
      // Plain ToString here, unlike the FormatLong text set in OnNewLeagueUserStatus.
      leaguePointsLabel.text = leaguesFeature.seasonLeaguesPoints.ToString();
    }

    private void OnViewLoaded(GameObject view)
    {
      // A failed load leaves the spinner on and currentView empty.
      if (view == null)
      {
        Log.instance.Error("LeaguesContainerPopup: Unable to load view from prefabName={0}", currentViewPrefabName);
        return;
      }

      BaseLeaguesView baseLeaguesView = view.GetComponent<BaseLeaguesView>();
      if (baseLeaguesView != null)
      {
        // The container is set before Initialize so the view can reach this popup while
        // initializing.
        baseLeaguesView.SetContainer(this);
        baseLeaguesView.Initialize();
      }

      // Kept so the next ClearView recycles it.
      currentView = view;

      if (loadingSpinnerRoot != null)
      {
        loadingSpinnerRoot.SetActive(false);
      }
    }

    private void OnRewardsPopup(string destination, object data)
    {
      PopupFactory.instance.CreatePopup(RewardsPopupName, null, false);
    }

    /// <summary>
    /// The location is "lobby" or "table" from the current screen; any other screen, or a missing
    /// feature, sends the fields to the failed-call path. Here the location fills the third field,
    /// and family and genus follow it.
    /// </summary>
    public void RewardsButtonPressed()
    {
      bool failedTrack = false;
      string location = null;
      string currentScreenClass = ScreenManager.instance.GetCurrentScreen();
      if(currentScreenClass == "LobbyScreen")
      {
        location = "lobby";
      }
      else if(ScreenManager.instance.AtTableScreen())
      {
        location = "table";
      }
      else
      {
        failedTrack = true;
      }

      string tier = null;
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature != null)
      {
        tier = leaguesFeature.tierAsZtrackFamily;
      }
      else
      {
        failedTrack = true;
      }

      
      // Standard fields for this flow
      string family = "frame";
      string genus = "rewards";
      string subject = "leagues";
      string phylum = "1";
      string order = "click";

      if(failedTrack)
      {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(subject,phylum,location, family, genus, tier, order);
      }
      else 
      {
        ZTrackPhpWrapper.instance.AppendCounter (subject,phylum,location, family, genus, tier, order);
      }
    }
  }
}
