using System;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Math = System.Math;

namespace Wellezo.Poker.Features.CompetitionEvents {

  public class CompetitionEventsLeaderboardAjaxHandler : CompetitionEventsBaseRequestHandler<CompetitionEventsLeaderboardDataSource> {

    #region Properties

    #region Constants

    private const string LeadersKey = "lb";
    /// <summary>
    /// The index of the first slot we want to begin filling in on the *user* portion of the leaderboard. It's 3 as opposed to 0 as we don't want
    /// to fill in the entries that go on the top half!
    /// </summary>
    private const int FirstCellIndex = 3;
    /// <summary>
    /// The minimum amount of users we need in order for the leaderboard design to work as intended.
    /// </summary>
    private const int MinRequiredUserCount = 9;

    #endregion

    #endregion

    #region Fields

    private static readonly ClassLogger classLogger = new ClassLogger(typeof(CompetitionEventsLeaderboardAjaxHandler).FullName);

    public readonly int eventId;

    #endregion

    #region Constructors

    public CompetitionEventsLeaderboardAjaxHandler(int eventId) {
      this.eventId = eventId;
    }

    #endregion

    #region Helpers

    protected override AjaxRequest GetRequest() {
      return new CompetitionEventsLeaderboardRequest(eventId);
    }

    /// <summary>
    /// Splits the "lb" array into ranks 1–3 and the rest, then pads short boards. Returns null on
    /// an unsuccessful response, a nonzero "ec", or a missing "lb".
    /// </summary>
    protected override CompetitionEventsLeaderboardDataSource ValidateResponse(AjaxResponse response) {

      if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response)) {
        classLogger.Error("ValidateResponse", "Response is missing data", string.Empty);
        return null;
      }

      /* Parse the AJAX body appropriately and then create the data source from the results. */
      int userCount = 0;
      List<object> leaders = null;
      try {
        int errorCode = response.responseData.GetIntStrict(ErrorCodeKey);
        if (errorCode != ErrorCodeSuccess) {
          CompetitionEventsFeature.GetEventZTrackReportForId(eventId)
            .ValueStrict(errorCode)
            .KingdomStrict(ZTrackConst.Kingdom.leaderboard)
            .GenusStrict(ZTrackConst.Genus.fail)
            .Report();
          classLogger.Error("ValidateResponse", "Backend responded with error", "errorCode={0}", errorCode);
          return null;
        }
        
        leaders = response.responseData.GetArrayStrict(LeadersKey);
      }
      catch (Exception e) {
        classLogger.Error("ValidateResponse", "Failed with exception", "message={0}", e.Message);
        return null;
      }

      var topLeaders = new List<CheckableDictionary>(FirstCellIndex);
      // Math.Max keeps the capacity at zero or more when fewer than three entries come back.
      var remainingLeaders = new List<CheckableDictionary>(Math.Max(0, leaders.Count - FirstCellIndex));
      // Stays -10 when no entry has "im" set, meaning the player is not on the board.
      int indexOfMe = -10;
      for (int i = 0, iMax = leaders.Count; i < iMax; i++) {
        // Entries that are not dictionaries are skipped but still use up their position. If entry
        // 2 is invalid, ranks 1 and 3 remain.
        var indexUser = leaders[i] as Dictionary<string, object>;
        if (indexUser == null) {
          // Skip off of the remaining users we will append to this leaderboard user. 
          classLogger.Warning("HandleSuccess", "Detected an invalid leaderboard user served from the backend!", "Rank={0}", i);
          continue;
        }

        // Counts only valid entries. Rank "r" is the 1-based array position.
        userCount++;

        // Insert an explicit rank value from the backend:
        indexUser["r"] = i + 1;
        var indexUserCheckable = new CheckableDictionary(indexUser);
        // "im" marks the current player. If several entries set it, the last one wins.
        if (indexUserCheckable.GetBool("im", false)) {
          indexOfMe = i + 1;
        }
        AddLeaderboardEntry(topLeaders, remainingLeaders, indexUserCheckable, i);
      }
      
      // Pads only non-empty boards up to nine. With 5 valid users, dummies with ranks 6–9 are
      // added. An empty board stays empty.
      if (userCount > 0) {
        for (int i = userCount; i < MinRequiredUserCount; i++) {
          var dummyEntry = new Dictionary<string, object>();
          dummyEntry["r"] = i + 1;
          // Dummy entries carry only "r".
          AddLeaderboardEntry(topLeaders, remainingLeaders, new CheckableDictionary(dummyEntry), i);
        }
      }

      // userCount excludes the dummy entries.
      CompetitionEventsLeaderboardDataSource result = new CompetitionEventsLeaderboardDataSource(userCount, indexOfMe, topLeaders, remainingLeaders);
      return result;
    }
    
    protected override void HandleFailure(AjaxResponse response) {
      // We don't need to handle failures when requesting leaderboard data, as this error can be suppressed and handled explicitly still by falling back
      // to the Additional Info data source (which likely has been fetched already at this point.)
      return;
    }

    /// <summary>
    /// We split the dictionaries up accordingly here, as the top leaders use a slightly different set of assets and as such
    /// are easier to organize by nature into their own collection compared to the remaining users.
    /// </summary>
    /// <param name="topLeaders">The constant list of top leaders.</param>
    /// <param name="leaders">The non-constant list of leaders that we can freely modify.</param>
    /// <param name="dictionary">The dictionary for this entry.</param>
    /// <param name="index">The index of this leaderboard entry in relation to the array of all returned users from the backend.</param>
    private void AddLeaderboardEntry(List<CheckableDictionary> topLeaders, List<CheckableDictionary> leaders, CheckableDictionary dictionary, int index) {
      if (index < FirstCellIndex) {
        // Insert it into the top leaders list:
        topLeaders.Add(dictionary);
      }
      else {
        // Insert it into the non top leader list:
        leaders.Add(dictionary);
      }
    }

    #endregion
  }
}
