/*
 * Binds a profile dictionary to the leagues career button. It turns the numeric snid and the uid
 * into the button's identity, reads the player's tier, and picks the tracking class from the
 * profile type.
 */
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.UI.LeaguesV2
{
  public class UserProfileLeaguesButton : LeaguesCareerButton, IDictionaryDataBindingUpdater
  {
    /// <summary>
    /// The profile carries snid as a number (as LikeButton reads it). Missing keys fall back to
    /// an empty snid/uid and tier 0.
    /// </summary>
    public void UpdateFromDictionary(CheckableDictionary dictionary)
    {
      // A missing or negative snid reads as -1 and is passed on as an empty string, while snid 5
      // becomes "5".
      int snid = dictionary.GetInt("snid", -1);
      SetSnUid(snid < 0 ? string.Empty : snid.ToString(), dictionary.GetString("uid", string.Empty));
      currentTier = dictionary.GetInt("leaguesV2Tier", 0);
      SetupZTrackClass(dictionary);
    }

    private void SetupZTrackClass(CheckableDictionary dictionary)
    {
      bool isBuddy = dictionary.GetBool("profileTypeBuddy", false);
      bool isSelf = dictionary.GetBool("profileTypeSelf", false);
      // Self wins over buddy when both flags are set, and a profile with neither flag counts as an
      // opponent.
      if (isSelf)
      {
        zTrackClass = LeaguesCareerButton.ZTrackSelfKey;
      }
      else if (isBuddy)
      {
        zTrackClass = LeaguesCareerButton.ZTrackFriendKey;
      } 
      else
      {
        zTrackClass = LeaguesCareerButton.ZTrackOpponentKey;
      }
    }
  }
}
