/*
 * Wraps the competition-event progress payload for data binding, turning keyed entries into typed
 * properties for the current user's level, progress, gift and level texts. UpdateFromDictionary is
 * the only entry point for new data: it swaps in the payload and rebuilds the ranked top-user list
 * from the ttp array, giving each entry a rank. SetUsersRank adds the same kind of rank to the
 * current payload, so it must be called after the update it belongs to.
 */
using System.Collections.Generic;

using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CompetitionEvents.DataSources
{
  public class CompetitionEventsProgressDataSource :
    IDictionaryDataBindingUpdater
  {
    #region constants

    /// <summary>
    /// Top-level keys are read straight from the payload, while the sub keys further down are read
    /// inside each ttp entry. That is why lvl, pr and prm appear twice with the same string.
    /// </summary>
    public const string ProgressErrorCodeKey = "ec";

    public const string ProgressDataKey = "pd";

    public const string ProgressLevelKey = "lvl";

    public const string ProgressCurrentUserKey = "pr";

    public const string ProgressRawScoreKey = "rs";

    public const string ProgressNextLevelKey = "prm";

    public const string ProgressGiftIdKey = "gi";

    public const string ProgressTopUserLevelKey = "ttp";

    public const string ProgressNameSubKey = "n";

    public const string ProgressUrlSubKey = "u";

    public const string ProgressLevelSubKey = "lvl";

    public const string ProgressAmountSubKey = "pr";

    public const string ProgressMaximumSubKey = "prm";

    public const string LevelTitleKey = "lt";

    public const string LevelBodyKey = "lb";

    public const string ProgressIsMeSubKey = "im";

    public const string ProgressGiftImageUrl = "tiu";

    #endregion

    

    #region fields

    /// <summary>
    /// Null until the first UpdateFromDictionary call. Each update then replaces it with a new
    /// list, which is empty for a null or empty payload.
    /// </summary>
    List<CheckableDictionary> topLeaders;
    #endregion

    #region ctor

    public CompetitionEventsProgressDataSource()
    {
      // Starts empty so the properties have a dictionary to read before any payload arrives.
      this.rawData = new CheckableDictionary();
    }
    #endregion

    #region properties
    public CheckableDictionary rawData
    {
      get;
      private set;
    }

    public string CompetitionLevelTitle
    {
      get
      {
        return this.rawData.GetStringStrict(LevelTitleKey);
      }
    }

    public string CompetitionLevelBody
    {
      get
      {
        return this.rawData.GetStringStrict(LevelBodyKey);
      }
    }

    public int currentUsersLevel
    {
      get
      {
        return this.rawData.GetIntStrict(ProgressLevelKey);
      }
    }

    /// <summary>
    /// The point value which indicates the number of points a user has earned towards the
    /// current goal.
    /// Also know as current level progress.
    /// </summary>
    public int currentUsersProgress
    {
      get
      {
        return this.rawData.GetIntStrict(ProgressCurrentUserKey);
      }
    }

    /// <summary>
    /// The total points required in order to advance to the next progress bar level, starting from 0.
    /// </summary>
    public int currentUsersMaxProgress
    {
      get
      {
        return this.rawData.GetIntStrict(ProgressNextLevelKey);
      }
    }

    public int progressRawScore
    {
      get
      {
        return this.rawData.GetIntStrict(ProgressRawScoreKey);
      }
    }

    public int progressGiftId
    {
      get
      {
        return this.rawData.GetIntStrict(ProgressGiftIdKey);
      }
    }

    public string progressGiftImageUrl
    {
      get
      {
        return this.rawData.GetStringStrict(ProgressGiftImageUrl);
      }
    }

    /// <summary>
    /// Returns the list built by the latest update, not a copy of it.
    /// </summary>
    public List<CheckableDictionary> topUserProgress
    {
      get
      {
        return this.topLeaders;
      }
    }
    #endregion

    #region methods

    /// <summary>
    /// Replaces the whole payload rather than merging into it, so keys from an earlier update,
    /// including a rank set by SetUsersRank, do not carry over.
    /// </summary>
    public void UpdateFromDictionary(CheckableDictionary payload)
    {
      this.rawData = payload;

      this.topLeaders = new List<CheckableDictionary>();

      if (payload == null || payload.Count == 0)
      {
        return;
      }

      // The top-user array is optional; without it the ranked list stays empty.
      List<object> topUsersData = payload.GetArray(ProgressTopUserLevelKey);

      if (topUsersData != null)
      {
        // Ranks follow array position. With three entries where the second is not a dictionary,
        // the first gets r=1 and the third r=3, and no entry gets rank 2.
        for (int index = 0; index < topUsersData.Count; index++)
        {
          var topUserData = topUsersData[index] as Dictionary<string, object>;

          if (topUserData != null)
          {
            //We add a special key holding the rank of the player
            topUserData["r"] = (index + 1);
            this.topLeaders.Add(new CheckableDictionary(topUserData));
          }
        }
      }
    }

    /// <summary>
    /// Uses the same r key that UpdateFromDictionary gives to top-user entries, so the user's own
    /// data can be shown like a ranked row.
    /// </summary>
    public void SetUsersRank(int value)
    {
      this.rawData.AddDataItem("r", value);
    }
    #endregion
  }
}
