using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.UI.LeaguesV2
{
    /// <summary>
    /// Shows a league tier's badge: the sprite named after the tier and, when the prefab has one,
    /// the tier's name. A tier given by index is looked up in the loaded leagues model.
    /// </summary>
    public class BadgeDisplayer : Behavior
    {
        public UISprite badgeSprite;

        [SerializeField]
        private UILabel tierNameLabel;

        /// <summary>
        /// A tier index outside the loaded tiers hides the badge.
        /// </summary>
        public void SetupBadge(int tierIndex)
        {
            LeaguesV2Feature leagues = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (leagues == null || leagues.model == null || leagues.model.tiers == null
                || tierIndex < 0 || tierIndex >= leagues.model.tiers.Count)
            {
                Log.instance.Warning("BadgeDisplayer: no tier at index={0} on {1}", tierIndex, name);
                badgeSprite.gameObject.SetActive(false);
                return;
            }

            TierData tier = leagues.model.tiers[tierIndex];
            SetupBadge(tier.tierName, tier.localizedName);
        }

        public void SetupBadge(string spriteName, string localizedName)
        {
            badgeSprite.gameObject.SetActive(true);
            badgeSprite.spriteName = spriteName;

            if (tierNameLabel != null)
            {
                tierNameLabel.text = localizedName;
            }
        }
    }
}
