/*
 * Binds the lucky bonus achievement id in IdLever to the shared Google Play achievement base
 * class.
 */
using Wellezo.Auth.GooglePlay;

namespace Wellezo.Poker.Features.GooglePlayAchievements
{
    /// <summary>
    /// Collecting a Lucky Bonus.
    /// </summary>
    public class LuckyBonusAchievement : GooglePlayAchievement
    {
        public const string IdLever = "googlePlay.achievement.luckyBonus";

        public LuckyBonusAchievement() : base(IdLever)
        {
        }
    }
}
