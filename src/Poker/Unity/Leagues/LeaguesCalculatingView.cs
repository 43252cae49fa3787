/*
 * Sends a leagues "calculating_results" view counter to ZTrack when the view starts, using the
 * cached Leagues feature's tier as one field. If the feature is not cached, the same fields go to
 * the failed-call path instead, with the tier left null.
 */
using Wellezo.Casino;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Unity.Leagues
{
  public class LeaguesCalculatingView : BaseLeaguesView
  {
    public void Start()
    {
      TrackLeaguesCalculatingFlow();
    }

    /// <summary>
    /// Nothing to set up; tracking runs from Start.
    /// </summary>
    public override void Initialize()
    {
    }

    public void TrackLeaguesCalculatingFlow ()
    {
      bool failedTrack = false;

      string tier = null;
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature != null)
      {
        tier = leaguesFeature.tierAsZtrackFamily;
      }
      else
      {
        failedTrack = true;
      }

      // Standard fields for this flow
      string family = "calculating_results";
      string genus = null;
      string subject = "leagues";
      string phylum = "1";
      string klass = null;
      string order = "view";

      if(failedTrack)
      {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(subject,phylum,family,klass,genus,tier,order);
      }
      else 
      {
        ZTrackPhpWrapper.instance.AppendCounter (subject,phylum,family, klass, genus, tier, order);
      }
    }
  }
}
