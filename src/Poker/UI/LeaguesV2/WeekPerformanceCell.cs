/*
 * Fills one week's cell in a leagues performance list, either as an unranked placeholder with the
 * default sprite or as a ranked week showing the tier badge and the score as chips won. Both paths
 * choose the title from how many weeks back the cell is and overwrite every label, so one cell can
 * be switched between the two modes.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.LeaguesV2
{
  public class WeekPerformanceCell : BadgeDisplayer
  {
    private const string TierKey         = "t";
    private const string RankKey         = "r";
    private const string ScoreKey        = "s";

    private const string CurrentWeekLocKey = "leaguesv2.performance.currentWeek";
    private const string LastWeekLocKey = "leaguesv2.performance.lastWeek";
    private const string WeeksAgoLocKey = "leaguesv2.performance.weeksAgo";
    private const string CurrentRankLocKey = "leaguesv2.performance.currentRank";
    private const string ChipsWonLocKey = "leaguesv2.performance.chipsWon";
    private const string UnrankedLocKey = "leaguesv2.performance.unranked";

    [SerializeField, RequireField]
    private UILabel titleLabel;

    [SerializeField, RequireField]
    private UILabel subTitleLabel;

    [SerializeField, RequireField]
    private UILabel bodyLabel;

    [SerializeField, RequireField]
    private GameObject highlight;

    [SerializeField, RequireField]
    private GameObject defaultSprite;

    public void ShowDefaultData(int intervalsAgo)
    {
      defaultSprite.SetActive(true);
      badgeSprite.gameObject.SetActive(false);

      // Only 1 gets the last-week text; any other count, including 0, goes to the weeks-ago text
      // with the count as its argument.
      if (intervalsAgo == 1)
      {
        titleLabel.text = LastWeekLocKey.ZLocalize();
      }
      else
      {
        titleLabel.text = WeeksAgoLocKey.ZLocalize(intervalsAgo);
      }
      subTitleLabel.text = UnrankedLocKey.ZLocalize();
      bodyLabel.text = string.Empty;
      highlight.SetActive(false);
    }

    public void ShowPerformanceData(int intervalsAgo, int tier, int rankIndex, long score)
    {

      defaultSprite.SetActive(false);
      badgeSprite.gameObject.SetActive(true);

      SetupBadge(tier);

      // Cleared first so that only the current-week cell (intervalsAgo 0) ends up highlighted.
      highlight.SetActive(false);

      if (intervalsAgo == 0)
      {
       titleLabel.text = CurrentWeekLocKey.ZLocalize();
       highlight.SetActive(true);
      }
      else if (intervalsAgo == 1)
      {
        titleLabel.text = LastWeekLocKey.ZLocalize();
      }
      else
      {
        titleLabel.text = WeeksAgoLocKey.ZLocalize(intervalsAgo);
      }

      subTitleLabel.text = ChipsWonLocKey.ZLocalize();
      // The body shows the score through the shared currency formatter.
      bodyLabel.text     = StringFormatUtility.FormatLongForDollarCurrency(score, true);
    }
  }
}
