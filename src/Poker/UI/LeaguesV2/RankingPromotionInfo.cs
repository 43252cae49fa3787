using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.UI.LeaguesV2
{
    /// <summary>
    /// The rank bar of the league lobby button: where the player's rank stands against the
    /// current tier's promotion cutoff, and how far their score is toward the tier's instant
    /// promotion goal.
    /// </summary>
    public class RankingPromotionInfo : Behavior
    {
        private const string InPromotionZoneLocKey = "leaguesv2.lobby.rankbar.promotion";
        private const string RanksToPromotionLocKey = "leaguesv2.lobby.rankbar.ranksToPromotion";
        private const string TopTierLocKey = "leaguesv2.lobby.rankbar.topTier";

        [RequireField, SerializeField]
        private UILabel promotionLabel;

        [RequireField, SerializeField]
        private UIProgressBar instantPromotionProgress;

        /// <summary>
        /// Ranks are zero-based and promotionCutoff counts the promoted places, so a player at
        /// ranking 7 with a cutoff of 5 is 3 places from promotion. Without a leaderboard entry for
        /// the player the bar is left empty.
        /// </summary>
        public void Setup(LeaguesV2Feature leaguesV2)
        {
            LeaguesV2FeatureModel model = leaguesV2.model;
            LeaderboardPlayer user = model.leagueLeaderboardUser;
            TierData tier = model.currentTier;
            if (user == null || tier == null)
            {
                promotionLabel.text = string.Empty;
                instantPromotionProgress.value = 0f;
                return;
            }

            bool isTopTier = model.currentTierIndex >= model.tiers.Count - 1;
            if (isTopTier)
            {
                promotionLabel.text = TopTierLocKey.ZLocalize(user.ranking + 1);
            }
            else if (leaguesV2.GetTierZone(model.currentTierIndex, user.ranking) == LeaguesV2Feature.TierZone.Promotion)
            {
                promotionLabel.text = InPromotionZoneLocKey.ZLocalize(model.tiers[model.currentTierIndex + 1].localizedName);
            }
            else
            {
                promotionLabel.text = RanksToPromotionLocKey.ZLocalize(user.ranking - tier.promotionCutoff + 1);
            }

            // The top tier has no instant promotion, and a goal of 0 means none is set.
            if (isTopTier || tier.instantPromotionPointsGoal <= 0)
            {
                instantPromotionProgress.value = isTopTier ? 1f : 0f;
            }
            else
            {
                instantPromotionProgress.value = Mathf.Clamp01((float)user.score / tier.instantPromotionPointsGoal);
            }
        }
    }
}
