using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;

namespace Wellezo.Poker.Features.LeaguesV2
{
  // Right now, this class is ONLY intended for use with the Round Result Detail Promo 
  // on the client.  If we want to share it for something like the V1 version of this Promo,
  // That should be possible with a custom 'button' but that does require a refactor
  // of this class first.
  public class TrackLeaguesV2PushNotificationToggle : Behavior
  {
    [SerializeField, RequireField]
    public UIToggle toggle;

    private const string LeaguesPnTaxonomyKey = "leagues_pn";
    /// <summary>
    /// Sends one analytics event for each change of the push-notification toggle. The listener is
    /// added here and removed in OnDestroy.
    /// </summary>
    public void Start()
    {
      EventDelegate.Add(toggle.onChange, TrackPushNotificationChange);
    }

    public void OnDestroy()
    {
      EventDelegate.Remove(toggle.onChange, TrackPushNotificationChange);
    }

    private void TrackPushNotificationChange()
    {
      // On maps to opt_in and off maps to opt_out.
      var genus = toggle.value ? ZTrackConst.Genus.opt_in : ZTrackConst.Genus.opt_out;
      LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
      // A missing feature is only logged. The report is still sent with a null family (tier
      // index).
      if (leaguesV2Feature == null)
      {
        Log.instance.Error("LeaguesV2PushNotificationToggle: TrackPushNotificationChange called without a loaded LeaguesFeature");
      }

      ZTrackReport report = new ZTrackReport();
      report.Counter(ZTrackConst.Counter.leaguesv2);
      report.Kingdom(ZTrackConst.Kingdom.settings);
      report.Phylum(LeaguesPnTaxonomyKey);
      report.Class(ZTrackConst.Class.toggle);
      report.Genus(genus);
      report.FamilyStrict(leaguesV2Feature == null
                          ? null
                          : leaguesV2Feature.model.currentTierIndex.ToString());
      report.Report();
    }
  }
}
