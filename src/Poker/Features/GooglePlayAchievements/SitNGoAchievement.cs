using Wellezo.Auth.GooglePlay;

namespace Wellezo.Poker.Features.GooglePlayAchievements
{
    /// <summary>
    /// Winning a Sit &amp; Go tournament.
    /// </summary>
    public class SitNGoAchievement : GooglePlayAchievement
    {
        public const string IdLever = "googlePlay.achievement.sitNGo";

        public SitNGoAchievement() : base(IdLever)
        {
        }
    }
}
