/*
 * An invite button that keeps a table-invite router destination registered while at least one such
 * button exists. A static count rises in Start, and the last OnDestroy removes the destination. A
 * press inside the button reports a social tracking counter, or reports a failed call when the
 * game mode or table description is unavailable. It then requests the friend presence feature,
 * which either shows the friend presence popup or routes to the invite destination, and that
 * destination creates the table invite popup.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Poker.UI.Screens
{
public class TableInviteButton : Wellezo.Casino.Unity.Behavior
{
  private const string tableInvitePopupName = "TableInvitePopup";

  public string tableInviteDestination = "TableInvite";

  /// <summary>
  /// Shared by all instances; counted makes each instance decrement at most once, and only if its
  /// Start ran.
  /// </summary>
  private static int activeButtonCount = 0;
  private bool counted = false;


  public void Start()
  {
    activeButtonCount++;
    counted = true;
    // Only the first button registers the destination; later ones find it already valid.
    if (PokerRouter.instance.IsDestinationValid(tableInviteDestination) == false)
    {
      PokerRouter.instance.AddDestination(tableInviteDestination, TableInvite);
    }
  }

  public void OnDestroy()
  {
    if (counted == false)
    {
      return;
    }
    counted = false;
    activeButtonCount--;
    // For example, with two buttons the count is 2: the first destroy leaves 1 and keeps the
    // destination, and the second reaches 0 and removes it.
    if (activeButtonCount == 0)
    {
      PokerRouter.instance.RemoveDestination(tableInviteDestination);
    }
  }

  public void OnPress (bool isDown)
  {
    if (UnityExtensionMethods.PressInsideSelf(this, isDown))
    {
      bool zTrackFailure = false;
      string reportTitle = "social";
      string genus = null;
      string kingdom = "table_invite";
      string family = ZTrackUtil.CurrentGameMode();
      string species = null;
      string action = "button_table";
      string stage = "click";

      // Any missing field turns the report into a failed-call record instead of a counter.
      if (family == null)
      {
        zTrackFailure = true;
      }
      ZTrackTableDescription currentTableDescription = ZTrackUtil.CurrentTableDescription();        
      if (currentTableDescription == null)
      {
        zTrackFailure = true;
      }
      else
      {
        species = currentTableDescription.value;
      }

      if (zTrackFailure)
      {
        Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.FailedToMakeZTrackCall(reportTitle, genus, kingdom, family, species, action, stage, null);
      }
      else
      {
        Wellezo.Casino.Singleton<Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper>.instance.AppendCounter(reportTitle, genus, kingdom, family, species, action, stage, null);
      }

      CasinoApp.instance.features.Request<FriendPresenceFeature>(OnFriendPresenceLoaded, false);
    }
  }
  private void OnFriendPresenceLoaded(FriendPresenceFeature friendPresenceFeature)
  {
    if (friendPresenceFeature.ShowFriendList())
    {
        Singleton<PopupManager>.instance.ShowPopup( "FriendPresencePopup" );
    }
    else
    {
        PokerRouter.instance.RequestDestination(tableInviteDestination);
    }
  }

  // Designed for hooking up to a destination machine that will direct the request to the TableInvitePopup
  public static void TableInvite(string destination, object data)
  {
    // Router handler: the destination and data arguments are ignored and the popup is always
    // created by name.
    Singleton<PopupFactory>.instance.CreatePopup(tableInvitePopupName, null);
  }
}

} // namespace Wellezo.Poker.UI.Screens
