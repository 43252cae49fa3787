/*
 * Places this object's panel one depth above the enclosing end-of-season popup's panel when it
 * starts, so its content draws above that popup.
 */
using Wellezo.Casino.Unity;
using Wellezo.Poker.Unity.Leagues.EndOfSeason;

namespace Wellezo.Poker.Unity.Leagues
{
  public class LeaguesEosSummary : Behavior
  {
    public UIPanel panel;

    public void Start()
    {
      EndOfSeasonPopup parentPanel = gameObject.GetComponentInParent<EndOfSeasonPopup>();

      AssertTrue(parentPanel != null, "Missing UIPanel in LeaguesEosSummary prefab. The prefab might have depth issues and content might not appear properly.");

      panel.depth = parentPanel.parentPanel.depth + 1;
    }
  }
}
