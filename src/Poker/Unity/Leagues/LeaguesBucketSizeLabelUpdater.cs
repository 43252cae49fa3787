/*
 * Writes a localized bucket size into a label each time the component is enabled. It reads the
 * leaderboard size from the cached Leagues feature and adds an inspector-set offset. A missing
 * feature, a zero-size bucket, an unset label or an empty key logs a message and leaves the label
 * as it was.
 */
using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Unity.Leagues
{
  public class LeaguesBucketSizeLabelUpdater : Behavior
  {
    public UILabel labelToUpdate;
    public string labelTextKey;

    public int amountModifier;

    private void OnEnable()
    {
      Poker.Features.Leagues.LeaguesFeature leagues = CasinoApp.instance.features.GetCached<Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");

      if(leagues == null)
      {
        Log.instance.Error("Could not get a reference to the Leagues Feature");
        return;
      }

      if(leagues.bucketLeaderboard== null || leagues.bucketLeaderboard.size == 0)
      {
        Log.instance.Error("Leagues Bucket not set up correctly");
        return;
      }
        
      if(labelToUpdate == null)
      {
        Log.instance.Error("No label given to update.");
        return;
      }

      if(string.IsNullOrEmpty(labelTextKey))
      {
        Log.instance.Warning("Label Text Key is empty, unable to update label");
        return;
      }

      // The sum is taken in long before the cast back to int; for example, size 50 with modifier
      // -1 shows 49.
      int bucketSize = (int) ((long) leagues.bucketLeaderboard.size + amountModifier);
      
      labelToUpdate.text = labelTextKey.ZLocalize(bucketSize);
    }
  }
}
