using Wellezo.Auth.GooglePlay;

namespace Wellezo.Poker.Features.GooglePlayAchievements
{
    /// <summary>
    /// Winning the final round of a shootout.
    /// </summary>
    public class ShootoutAchievement : GooglePlayAchievement
    {
        public const string IdLever = "googlePlay.achievement.shootout";

        public ShootoutAchievement() : base(IdLever)
        {
        }
    }
}
