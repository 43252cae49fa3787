using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

/// <summary>
/// # LeaguesTiersSubheading.cs
/// A class to set the text of the subheading in the tiers screen
/// </summary>
namespace Wellezo.Poker.Unity.Leagues {
  /// <summary>
  /// Fills the localized subheading's format placeholder with the name and suffix of the last
  /// sub-tier.
  /// </summary>
  public class LeaguesTiersSubheading : LocalizableLabel {

    public override void Localize() {
      // get the label if possible
      if(label == null) {
        label = gameObject.GetComponent<UILabel>();
      }

      // if key isn't defined, just use the uitext object
      if(string.IsNullOrEmpty(key)) {
        // With no key set, the label's current text is used as the localization key.
        key = label.text;
      }

      // localize if possible
      if(!string.IsNullOrEmpty(key)) {
        string localizedText = Singleton<Manager>.instance.Localize(key);

        LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
        // Returning here leaves the label untouched, not showing the raw localized text.
        if(leaguesFeature == null) {
          Log.instance.Error("Leagues feature {0} is null", "feature.UnifiedClient.Leagues");
          return;
        }

        List<LeaguesSubTierData> tiers = leaguesFeature.subTiers;

        int lastTierIndex = tiers.Count - 1;

        // With no sub-tiers, the localized text is shown unformatted, placeholder and all.
        if(lastTierIndex >= 0) {
          string tierNameAndSuffix = string.Format("{0} {1}", tiers[lastTierIndex].localizedName, tiers[lastTierIndex].localizedSuffix);
          // The localized string is expected to contain a {0} placeholder. Unescaped braces in a
          // translation would make string.Format throw.
          localizedText = string.Format(localizedText, tierNameAndSuffix);
        }

        label.text = localizedText;
      }
    }
  }
}
