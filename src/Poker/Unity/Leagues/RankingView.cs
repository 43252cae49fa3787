/*
 * Shows the user's leagues ranking: the current interval as week N of total, a countdown to the
 * interval's end, the user's subtier name and badge, and a leaderboard table that switches between
 * bucket and friend data sources. Initialize reads everything from the cached LeaguesFeature, and
 * OnLeaguesFeatureInitialized performs the same steps from a feature callback's arguments. When
 * the badge sprite lives in an atlas other than the one the image already uses, the atlas prefab
 * is requested from PrefabPoolManager and applied in OnBadgeImageAtlasLoaded. That prefab is held
 * until OnDestroy returns it to the pool. Button presses and views are recorded as leaderboard
 * stats.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
  public class RankingView : BaseLeaguesView
  {
    /// <summary>
    /// Localized with two arguments: the 1-based current interval and the number of intervals.
    /// </summary>
    private const string CurrentIntervalLocKey = "leagues.rankingview.intervalLabel";

    // Labels
    public CountdownLabel timeRemainingLabel;
    public UILabel currentWeekLabel;

    // Data sources
    public LeaguesRankingDataSource bucketSource;
    /// <summary>
    /// Swapped into tableView by the friend and bucket button handlers.
    /// </summary>
    public LeaguesRankingDataSource friendSource;

    // Dynamic table to display the leaderboard
    public DynamicTableView tableView;

    public UISprite userTierImage;
    public UILabel userTierLabel;

    /// <summary>
    /// Kept from the pool request until OnBadgeImageAtlasLoaded, which needs the atlas name and
    /// sprite name once the prefab arrives.
    /// </summary>
    private LeaguesFeature.BadgeImageData badgeImageData;
    /// <summary>
    /// Non-null only after an atlas prefab was accepted; OnDestroy recycles it.
    /// </summary>
    private GameObject badgeImageAtlasPrefab;

    private void Start()
    {
      AssertTrue(this.timeRemainingLabel != null, "this.timeRemainingLabel was null", "Leagues", "RankingView");
      AssertTrue(this.currentWeekLabel != null, "this.currentWeekLabel", "Leagues", "RankingView");
      AssertTrue(this.tableView != null, "this.tableView was null", "Leagues", "RankingView");
      AssertTrue(this.userTierImage != null, "this.userTierImage was null", "Leagues", "RankingView");
      AssertTrue(this.userTierLabel != null, "this.userTierLabel was null", "Leagues", "RankingView");
    }

    public override void Initialize()
    {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      // A missing feature or season closes the view, while each later failure only logs and
      // returns, leaving any labels already set in place.
      if (leaguesFeature == null)
      {
        Singleton<Log>.instance.Error("RankingView: Unable to get a reference to the leagues feature");
        DismissSelf();
        return;
      }

      LeaguesSeasonData season = leaguesFeature.season;
      if (season == null)
      {
        Singleton<Log>.instance.Error("RankingView: LeaguesFeature has no season data");
        DismissSelf();
        return;
      }
      int currentInterval = season.currentInterval;

      // currentInterval is 0-based: with currentInterval 2 and totalIntervals 8 the label receives
      // 3 and 8.
      this.currentWeekLabel.text = CurrentIntervalLocKey.ZLocalize(currentInterval + 1, season.totalIntervals);
      
      // A missing interval is logged but not fatal; the countdown keeps whatever value it had.
      if (leaguesFeature.interval == null)
      {
        Singleton<Log>.instance.Error("Leagues Interval is null in RankingView.Initialize");
      }
      else
      {
        this.timeRemainingLabel.countdownTimeInSeconds = (long)leaguesFeature.interval.timeRemainingInSeconds;
      }

      int currentTier = leaguesFeature.currentTier;
      // currentTier indexes subTiers, so it must lie in 0 to Count-1; with 5 subtiers a tier of 5
      // logs "out of bounds 0:4" and the badge is left unset.
      if (currentTier < 0 || currentTier >= leaguesFeature.subTiers.Count)
      {
        Singleton<Log>.instance.Error("Current Tier={0} is out of bounds 0:{1} in RankingView.Initialize", currentTier, leaguesFeature.subTiers.Count - 1);
        return;
      }

      this.userTierLabel.text = leaguesFeature.subTiers[currentTier].displayName;

      if (leaguesFeature.bucketLeaderboard == null)
      {
        Singleton<Log>.instance.Error("Bucket Leaderboard is null in RankingView.Initialize");
        return;
      }

      LeaguesPlayer user = leaguesFeature.bucketLeaderboard.user;
      if (user == null) 
      {
        Singleton<Log>.instance.Error("Bucket Leaderboard User is null in RankingView.Initialize");
        return;
      }

      // The badge is chosen by interval; the user's ranking appears only in the error message.
      this.badgeImageData = leaguesFeature.GetImageForUserInterval(currentInterval, false);
      if (this.badgeImageData == null)
      {
        Singleton<Log>.instance.Error("Badge image data for subtier={0} and rank={1} is null in RankingView.Initialize", currentTier, user.ranking);
        return;
      }

      // Comparing atlas names avoids a pool request when the image already uses the needed atlas,
      // in which case only the sprite changes.
      if (this.userTierImage.atlas == null || this.userTierImage.atlas.name != this.badgeImageData.atlas)
      {
        PrefabPoolManager.instance.RequestInstance(this, this.badgeImageData.atlas, base.transform, this.OnBadgeImageAtlasLoaded);
      }
      else
      {
        this.userTierImage.spriteName = this.badgeImageData.sprite;
      }
      // The view stat is recorded only when every earlier check passed.
      this.TrackLeaderboardStat("league_leaderboard", "view");
    }

    private void OnDestroy()
    {
      // The pool manager may already be gone during teardown, so nothing is touched then; removing
      // the request keeps a late OnBadgeImageAtlasLoaded from reaching this destroyed view.
      if (PrefabPoolManager.IsInstanceValid())
      {
        PrefabPoolManager.instance.RemovePrefabRequest(this);

        if (this.badgeImageAtlasPrefab != null)
        {
          PrefabPoolManager.instance.Recycle(this.badgeImageAtlasPrefab);
        }
      }
    }

    public void FriendButtonPressed()
    {
      TrackLeaderboardStat("friend_leaderboard", "click");
      // Each switch records a click, changes the table's source, then records a view for the
      // chosen board.
      this.SetDataSourceForLeaderboardTableView(this.friendSource);
      TrackLeaderboardStat("friend_leaderboard", "view");
    }

    public void BucketButtonPressed()
    {
      TrackLeaderboardStat("league_leaderboard", "click");
      this.SetDataSourceForLeaderboardTableView(this.bucketSource);
      TrackLeaderboardStat("league_leaderboard", "view");
    }

    public void HelpButtonPressed()
    {
      TrackLeaderboardStat("how_leagues_works", "click");
    }

    private void SetDataSourceForLeaderboardTableView(DynamicTableDataSource dataSource)
    {
      this.tableView.SetDataSource(dataSource);
    }

    /// <summary>
    /// Same steps as Initialize, except that the feature comes from the callback arguments, and a
    /// failed load or a feature that is not a LeaguesFeature closes the view.
    /// </summary>
    private void OnLeaguesFeatureInitialized(Feature genericFeature, string name, bool successful)
    {
      LeaguesFeature leaguesFeature = (genericFeature as LeaguesFeature);
      if (!successful || leaguesFeature == null)
      {
        Singleton<Log>.instance.Error("RankingView: Unable to get a reference to the leagues feature");
        DismissSelf();
        return;
      }

      LeaguesSeasonData season = leaguesFeature.season;
      if (season == null)
      {
        Singleton<Log>.instance.Error("RankingView: LeaguesFeature has no season data");
        DismissSelf();
        return;
      }
      int currentInterval = season.currentInterval;

      this.currentWeekLabel.text = CurrentIntervalLocKey.ZLocalize(currentInterval + 1, season.totalIntervals);
      
      if (leaguesFeature.interval == null)
      {
        Singleton<Log>.instance.Error("Leagues Interval is null in RankingView.OnLeaguesFeatureInitialized");
      }
      else
      {
        this.timeRemainingLabel.countdownTimeInSeconds = (long)leaguesFeature.interval.timeRemainingInSeconds;
      }

      int currentTier = leaguesFeature.currentTier;
      if (currentTier < 0 || currentTier >= leaguesFeature.subTiers.Count)
      {
        Singleton<Log>.instance.Error("Current Tier={0} is out of bounds 0:{1} in RankingView.OnLeaguesFeatureInitialized", currentTier, leaguesFeature.subTiers.Count - 1);
        return;
      }

      this.userTierLabel.text = leaguesFeature.subTiers[leaguesFeature.currentTier].displayName;

      if (leaguesFeature.bucketLeaderboard == null)
      {
        Singleton<Log>.instance.Error("Bucket Leaderboard is null in RankingView.OnLeaguesFeatureInitialized");
        return;
      }

      LeaguesPlayer user = leaguesFeature.bucketLeaderboard.user;
      if (user == null) 
      {
        Singleton<Log>.instance.Error("Bucket Leaderboard User is null in RankingView.OnLeaguesFeatureInitialized");
        return;
      }

      this.badgeImageData = leaguesFeature.GetImageForUserInterval(currentInterval, false);
      if (this.badgeImageData == null)
      {
        Singleton<Log>.instance.Error("Badge image data for subtier={0} and rank={1} is null in RankingView.OnLeaguesFeatureInitialized", currentTier, user.ranking);
        return;
      }

      if (this.userTierImage.atlas == null || this.userTierImage.atlas.name != this.badgeImageData.atlas)
      {
        PrefabPoolManager.instance.RequestInstance(this, this.badgeImageData.atlas, base.transform, this.OnBadgeImageAtlasLoaded);
      }
      else
      {
        this.userTierImage.spriteName = this.badgeImageData.sprite;
      }
      this.TrackLeaderboardStat("league_leaderboard", "view");
    }

    private void OnBadgeImageAtlasLoaded(GameObject prefab)
    {
      if (prefab == null)
      {
        Singleton<Log>.instance.Error("Badge atlas={0} could not be loaded", this.badgeImageData.atlas);
        return;
      }

      // get the atlas component from the prefab
      UIAtlas atlas = prefab.GetComponent<UIAtlas>();
      if (atlas == null)
      {
        Singleton<Log>.instance.Error("Could not find atlas component on badge atlas prefab={0}",  prefab.name);
        // A prefab without UIAtlas is not kept, so it goes straight back to the pool instead of
        // waiting for OnDestroy.
        PrefabPoolManager.instance.Recycle(prefab);
        return;
      }

      this.badgeImageAtlasPrefab = prefab; // we will need to recycle this on destroy
      // The sprite name belongs to the badge atlas, so it is set after the atlas is assigned.
      this.userTierImage.atlas = atlas;
      this.userTierImage.spriteName = this.badgeImageData.sprite;
    }

    private void TrackLeaderboardStat(string className, string genus)
    {
      bool requiredDataMissing = false;
      string kingdom = null;
      // Kingdom comes from the screen: LobbyScreen gives lobby, a table screen gives table, and
      // any other screen marks data missing, as does a missing cached feature.
      string currentScreen = BehaviorSingleton<ScreenManager>.instance.GetCurrentScreen();
      if (currentScreen == "LobbyScreen")
      {
        kingdom = "lobby";
      }
      else if (BehaviorSingleton<ScreenManager>.instance.AtTableScreen())
      {
        kingdom = "table";
      }
      else
      {
        requiredDataMissing = true;
      }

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

      string phylum = "frame";
      string family = "leagues";
      string version = "1";
      // With data missing, kingdom or tier may be null and the event goes to
      // FailedToMakeZTrackCall; otherwise, for example, BucketButtonPressed in the lobby appends
      // family leagues, version 1, kingdom lobby, phylum frame, class league_leaderboard, the tier
      // and genus click.
      if (requiredDataMissing)
      {
        Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.FailedToMakeZTrackCall(family, version, kingdom, phylum, className, tier, genus);
        return;
      }

      Singleton<Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper>.instance.AppendCounter(family, version, kingdom, phylum, className, tier, genus);
    }
  }
}
