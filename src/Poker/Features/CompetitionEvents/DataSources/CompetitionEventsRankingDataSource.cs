/*
 * Serves rows of one competition event's leaderboard to a dynamic table, along with layout values
 * set in the inspector. InitializeForEvent must succeed first: it records the event id and fires
 * the initialized event. Every later lookup fetches the event's leaderboard data source again from
 * the cached competition feature. Table cells come from the leaders list. The top-leader list is
 * reached through separate accessors, and all reads go through GetLeaderData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CompetitionEvents.DataSources
{
  public class CompetitionEventsRankingDataSource : DynamicTableDataSource
  {
    #region constants
    private const string CellPrefabName = "CompetitionEventsRankingCell";
    #endregion

    #region fields
    /// <summary>
    /// Layout values come from the Unity inspector and are returned unchanged by the matching
    /// overrides below.
    /// </summary>
    [SerializeField]
    private Vector2 cellDimensions;

    [SerializeField]
    private float cellBufferRatio;

    [SerializeField]
    private float startingVerticalOffset;

    [SerializeField]
    private UIScrollView scrollView;

    /// <summary>
    /// A preferred first row, which GetStartingIndex clamps into the current row range.
    /// </summary>
    [SerializeField]
    private int initialIndexOffset;

    [SerializeField]
    private string cellPrefabName;

    /// <summary>
    /// Stays -1 until InitializeForEvent succeeds, and is passed to GetLeaderboardDataSource on
    /// every lookup.
    /// </summary>
    private int eventId = -1;

    private ClassLogger logger = new ClassLogger(typeof(CompetitionEventsRankingDataSource).FullName);

    private bool isInitialized;
    #endregion

    #region methods

    /// <summary>
    /// Looks only at already cached features and never loads them. If either is missing it returns
    /// false and leaves the event id and initialized flag unchanged. Otherwise it records the event
    /// and then fires the initialized event, so listeners see IsInitialized as true.
    /// </summary>
    public bool InitializeForEvent(int eventId)
    {
      CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
      CompetitionEventsMainUIFeature mainUI = CasinoApp.instance.features.GetCached<CompetitionEventsMainUIFeature>();
      //check the features and their data sources are loaded
      if (feature == null || mainUI == null)
      {
        return false;
      }

      //start loading
      this.eventId = eventId;
      this.isInitialized = true;
      FireInitializedEvent();

      return true;
    }

    /// <summary>
    /// Shared lookup for both lists. A negative index, a missing feature, a missing data source or
    /// a missing list each log an error and return null.
    /// </summary>
    private CheckableDictionary GetLeaderData(int index, bool fromTopLeaders)
    {
      if (index < 0)
      {
        logger.Error("GetLeaderData",
                     "Index must be a non-negative integer",
                     "index={0} eventId={1}",
                     new object[] { index, eventId });

        return null;
      }

      CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();

      if (feature == null)
      {
        logger.Error("GetLeaderData",
                     "Could not load feature",
                     "feature={0}",
                     new object[] { typeof(CompetitionEventsFeature).Name });
        return null;
      }


      CompetitionEventsLeaderboardDataSource leaderboardDataSource = feature.GetLeaderboardDataSource(this.eventId);

      if (leaderboardDataSource == null)
      {
        logger.Error("GetLeaderData",
                     "Data source not loaded",
                     "eventId={0}",
                     new object[] { this.eventId });
        return null;
      }

      // true selects the top-leader list, false selects the full leaders list that backs the table
      // cells.
      List<CheckableDictionary> leaderboardData = 
        fromTopLeaders ? leaderboardDataSource.topLeaders : leaderboardDataSource.leaders;
      if (leaderboardData == null)
      {
        logger.Error("GetLeaderData",
                     "feature is missing required data",
                     "eventId={0}",
                     new object[] { eventId });
        return null;
      }

      // An index past the end also returns null, but without logging. For example, with 5 leaders,
      // index 5 gives null.
      return (index < leaderboardData.Count)
               ? leaderboardData[index]
               : null;
    }

    public CheckableDictionary GetTopLeaderAtIndex(int index)
    {
      return GetLeaderData(index, true);
    }

    /// <summary>
    /// Unlike GetCellCount, this returns 0 without logging when the feature or data source is
    /// absent.
    /// </summary>
    public int GetTopLeadersCellCount()
    {
      CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();
      if (feature == null)
      {
        return 0;
      }

      CompetitionEventsLeaderboardDataSource leaderboardDataSource = feature.GetLeaderboardDataSource(this.eventId);

      return (leaderboardDataSource != null && leaderboardDataSource.topLeaders != null)
               ? leaderboardDataSource.topLeaders.Count
               : 0;
    }

    public override bool IsInitialized()
    {
      return this.isInitialized;
    }

    public override CheckableDictionary GetTableCellDataAtIndex(int index)
    {
      return GetLeaderData(index, false);
    }

    /// <summary>
    /// Counts the leaders list. It returns 0 when the data is unavailable, and logs an error only
    /// if the feature or data source is missing.
    /// </summary>
    public override int GetCellCount()
    {
      CompetitionEventsFeature feature = CasinoApp.instance.features.GetCached<CompetitionEventsFeature>();

      //check that the leaderboard feature is loaded
      if (feature == null)
      {
        this.logger.Error("GetCellCount", "feature not loaded", "feature={0}", new object[] { typeof(CompetitionEventsFeature).Name });
        return 0;
      }

      //don't have the data to determine the count
      CompetitionEventsLeaderboardDataSource leaderboardDataSource = feature.GetLeaderboardDataSource(this.eventId);

      if (leaderboardDataSource == null)
      {
        this.logger.Error("GetCellCount", "CompetitionEventsLeaderboardDataSource not loaded", "eventId={0}", new object[] { this.eventId });

        return 0;
      }

      return (leaderboardDataSource.leaders != null) ? leaderboardDataSource.leaders.Count : 0;
    }

    public override Vector2 GetCellDimensions()
    {
      return this.cellDimensions;
    }

    public override string GetCellPrefabName()
    {
      return this.cellPrefabName;
    }

    public override UIScrollView GetScrollView()
    {
      return this.scrollView;
    }

    public override float GetCellBufferRatio()
    {
      return this.cellBufferRatio;
    }

    public override float GetFirstCellPositionNudge()
    {
      return this.startingVerticalOffset;
    }

    /// <summary>
    /// Queries the cell count again on each call. For example, an offset of 7 with 4 leaders starts
    /// at index 3, and an offset of 2 starts at 2.
    /// </summary>
    public override int GetStartingIndex()
    {
      return Mathf.Clamp(this.initialIndexOffset, 0, GetCellCount() - 1);
    }
    #endregion
  }
}
