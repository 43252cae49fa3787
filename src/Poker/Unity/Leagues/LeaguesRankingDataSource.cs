using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using UnityEngine;

/// <summary>
/// # LeaguesRankingDataSource.cs
/// A class that provides data for the leagues ranking list
/// </summary>
namespace Wellezo.Poker.Unity.Leagues {
  /// <summary>
  /// Feeds the dynamic table with one cell per player on either the friends leaderboard or the
  /// bucket leaderboard. Before the feature loads, the count is 0 and cell lookups return null.
  /// </summary>
  public class LeaguesRankingDataSource : DynamicTableDataSource {
    /// <summary>
    /// The different types of league rankings
    /// </summary>
    public enum RankingType {
      Friend,
      Bucket
    }

    /// <summary>
    /// Prefab name of cells to display in list
    /// </summary>
    private const string CellPrefabName = "LeaguesRankingCell";
    /// <summary>
    /// Key in cell data dictionary of the player's rank
    /// </summary>
    private const string RankKey = "LeaguesRank";
    /// <summary>
    /// Key in cell data dictionary of whether the player is in the promotion zone
    /// </summary>
    private const string InPromotionZoneKey = "LeaguesInPromotionZone";
    /// <summary>
    /// Key in cell data dictionary of whether the player is in the neutral zone
    /// </summary>
    private const string InNeutralZoneKey = "LeaguesInNeutralZone";
    /// <summary>
    /// Key in cell data dictionary of whether the player is in the demotion zone
    /// </summary>
    private const string InDemotionZoneKey = "LeaguesInDemotionZone";
    /// <summary>
    /// Key in cell data dictionary of the player's league score
    /// </summary>
    private const string ScoreKey = "LeaguesScore";
    /// <summary>
    /// Key in cell data dictionary of the player's first name
    /// </summary>
    private const string NameKey = "LeaguesName";
    /// <summary>
    /// Key in cell data dictionary of the player's profile picture url
    /// </summary>
    private const string ProfilePictureKey = "LeaguesProfilePicture";
    /// <summary>
    /// Key in cell data dictionary of whether the cell belongs to the user and should be highlighted
    /// </summary>
    private const string CellHighlightKey = "Highlight";
    /// <summary>
    /// Key in cell data dictionary of whether the player is in no zone
    /// </summary>
    private const string InNoZoneKey = "LeaguesNotInZone";
    
    public Vector2 cellDimensions;
    public float cellBufferRatio;
    public float startingVerticalOffset;
    /// <summary>
    /// ScrollView to connect this dynamic table
    /// </summary>
    public UIScrollView scrollView;
    /// <summary>
    /// Index offset for initial starting index
    /// </summary>
    public int initialIndexOffset;
    /// <summary>
    /// The type of ranking, Friend or Bucket
    /// </summary>
    public RankingType rankingType = RankingType.Friend;
    /// <summary>
    /// Prefab name of cells to display in list
    /// </summary>
    public string cellPrefabName;

    private bool isInitialized;

    /// <summary>
    /// Request for the leagues feature, cancelled when this script is destroyed
    /// </summary>
    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    /// <summary>
    /// Called by Unity when this script starts
    /// </summary>
    private void Start() {
      // Stays false until the feature callback runs. The table reads this through IsInitialized
      // and waits for FireInitializedEvent.
      isInitialized = false;

      // Request leagues feature
      leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(OnLeaguesFeatureInitialized);
    }

    /// <summary>
    /// Called by Unity when this script is destroyed
    /// </summary>
    private void OnDestroy() {
      leaguesFeatureRequest.Cancel();
    }

    #region implemented abstract members of DynamicTableDataSource

    /// <summary>
    /// Returns whether this data source is initialized
    /// </summary>
    /// <returns></returns>
    public override bool IsInitialized() {
      return isInitialized;
    }

    /// <summary>
    /// Returns a list of data required for each table cell
    /// </summary>
    /// <returns>The table cell data at index.</returns>
    /// <param name="index">Index.</param>
    public override CheckableDictionary GetTableCellDataAtIndex(int index) {
      // The index is cast to uint below, so a negative value would wrap to a huge index. It is
      // rejected here instead.
      if(index < 0) {
        Log.instance.Error("LeaguesRankingDataSource: Index must be a non-negative integer");
        return null;
      }

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature == null) {
        Log.instance.Error("LeaguesRankingDataSource: GetTableCellDataAtIndex called without a loaded LeaguesFeature");
        return null;
      }


      switch(this.rankingType) {
        case RankingType.Friend: {
          if(leaguesFeature.friendsLeaderboard == null) {
            Log.instance.Error("Friends Leaderboard is null in LeaguesRankingDataSource");
            return null;
          }

          // The index comes straight from the table. Bounds against size are left to
          // GetPlayerAtIndex.
          LeaguesPlayer player = leaguesFeature.friendsLeaderboard.GetPlayerAtIndex((uint)index);
          return GetDataFromLeaguesPlayer(player, leaguesFeature);
        }
        case RankingType.Bucket: {
          if(leaguesFeature.bucketLeaderboard == null) {
            Log.instance.Error("Bucket Leaderboard is null in LeaguesRankingDataSource");
            return null;
          }

          LeaguesPlayer player = leaguesFeature.bucketLeaderboard.GetPlayerAtIndex((uint)index);
          return GetDataFromLeaguesPlayer(player, leaguesFeature);
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the number of cells to display in the table
    /// </summary>
    /// <returns>The cell count.</returns>
    public override int GetCellCount() {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature == null) {
        Log.instance.Error("LeaguesRankingDataSource: GetCellCount called without a loaded LeaguesFeature");
        return 0;
      }

      switch(this.rankingType) {
        case RankingType.Friend: {
          if(leaguesFeature.friendsLeaderboard == null) {
            return 0;
          }

          // The uint size is cast to int. Values above int.MaxValue would turn negative.
          return (int)leaguesFeature.friendsLeaderboard.size;
        }
        case RankingType.Bucket: {
          if(leaguesFeature.bucketLeaderboard == null) {
            return 0;
          }

          return (int)leaguesFeature.bucketLeaderboard.size;
        }
      }

      return 0;
    }

    /// <summary>
    /// Returns the dimensions of each cell
    /// </summary>
    /// <returns>The cell dimensions.</returns>
    public override Vector2 GetCellDimensions() {
      return this.cellDimensions;
    }

    /// <summary>
    /// Returns the prefab name of the cell to display
    /// </summary>
    /// <returns>The cell prefab name.</returns>
    public override string GetCellPrefabName() {
      return this.cellPrefabName;
    }

    /// <summary>
    /// Returns the scroll view to use
    /// </summary>
    /// <returns>The scroll view.</returns>
    public override UIScrollView GetScrollView() {
      return this.scrollView;
    }

    /// <summary>
    /// Returns ratio of the buffer above/below the center cell
    /// This allows the dynamic table to know how far above/below the highlighted
    /// cell to keep live
    /// </summary>
    /// <returns>The cell buffer ratio.</returns>
    public override float GetCellBufferRatio() {
      return this.cellBufferRatio;
    }

    /// <summary>
    /// Returns the vertical offset of the first cell within the scroll view
    /// This allows the dynamic table to be flush with the top of the scroll view
    /// </summary>
    /// <returns>The first cell position vertical offset.</returns>
    public override float GetFirstCellPositionNudge() {
      return this.startingVerticalOffset;
    }

    /// <summary>
    /// Returns the index that the dynamic table should initialize bu
    /// Moving to this index
    /// </summary>
    /// <returns>The starting index.</returns>
    public override int GetStartingIndex() {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature == null) {
        return base.GetStartingIndex();
      }

      LeaguesLeaderboard leaderboard;
      switch(rankingType) {
        case RankingType.Bucket:
          leaderboard = leaguesFeature.bucketLeaderboard;
          break;
        case RankingType.Friend:
          leaderboard = leaguesFeature.friendsLeaderboard;
          break;
        default:
          return base.GetStartingIndex();
      }

      if(leaderboard == null || leaderboard.user == null) {
        return base.GetStartingIndex();
      }

      // The table opens around the user's own row, shifted by initialIndexOffset. For example,
      // userIndex 12 with offset -3 starts at 9, and userIndex 1 with offset -3 clamps to 0.
      int initialIndex = leaderboard.userIndex + this.initialIndexOffset;
      // The upper clamp is the cell count itself, not count - 1. An offset past the end can
      // therefore yield an index one beyond the last row.
      int finalIndex = Mathf.Clamp(initialIndex, 0, this.GetCellCount());

      return finalIndex;
    }
    #endregion implemented abstract members of DynamicTableDataSource

    /// <summary>
    /// Called by Leagues Feature when it has fully initialized
    /// </summary>
    /// <param name="leaguesFeature"></param>
    private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature) {
      // The flag is set before the event fires, so listeners that query IsInitialized see true.
      isInitialized = true;
      FireInitializedEvent();
    }

    /// <summary>
    /// Gets the CheckableDictionary from a LeaguesPlayer
    /// </summary>
    /// <returns>CheckableDictionary of user's data</returns>
    private CheckableDictionary GetDataFromLeaguesPlayer(LeaguesPlayer player, LeaguesFeature leaguesFeature) {
      Behavior.AssertTrue(leaguesFeature != null, "leaguesFeature was null", "Leagues", "feature", "DynamicTable");

      if(player == null) {
        Log.instance.Error("Player is null in GetDataFromLeaguesPlayer");
        return null;
      }
      
      // Create cell data with the base info
      Dictionary<string, object> dataDictionary = new Dictionary<string, object>();
      // Rankings are zero-based, and the cell shows them one-based. For example, ranking 0 shows
      // as 1.
      dataDictionary.Add(RankKey, StringFormatUtility.FormatUint(player.ranking + 1));
      dataDictionary.Add(ScoreKey, StringFormatUtility.FormatLong(player.score));
      dataDictionary.Add(NameKey, player.firstName);
      dataDictionary.Add(ProfilePictureKey, player.profilePictureUrl);

      if(player.isUser) {
        // This key is only added for the user's own row. Other rows leave it absent rather than
        // set to 0.
        dataDictionary.Add(CellHighlightKey, 1);
      }

      if(this.rankingType == RankingType.Friend) {
        // Friend rankings have no promotion or demotion zones, so every friend row is marked as in
        // no zone.
        dataDictionary.Add(InNoZoneKey, true);
      }
      else {
        int currentTier = leaguesFeature.currentTier;
        if(currentTier < 0 || currentTier >= leaguesFeature.subTiers.Count) {
          Log.instance.Error("CurrentTier={0} is outside of tier bounds 0:{1}", currentTier, leaguesFeature.subTiers.Count);
          // A null return for a bad tier means the bucket row gets no cell data at all, not just a
          // missing zone flag.
          return null;
        }

        LeaguesSubTierData subTierData = leaguesFeature.subTiers[currentTier];
        // This zone test matches LeaguesRankEnabling. Here promotionCutoff is a count of top
        // places, and demotionCutoff counts places from the bottom of maxBucketSize. For example,
        // with maxBucketSize 50 and demotionCutoff 10, rankings 40 to 49 fall in the demotion
        // zone.
        if(player.ranking < subTierData.promotionCutoff) {
          dataDictionary.Add(InPromotionZoneKey, true);
        }
        else if(player.ranking >= leaguesFeature.maxBucketSize - subTierData.demotionCutoff) {
          dataDictionary.Add(InDemotionZoneKey, true);
        }
        else {
          dataDictionary.Add(InNeutralZoneKey, true);
        }
      }
      
      return new CheckableDictionary(dataDictionary);
    }
  }
}
