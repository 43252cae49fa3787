using Wellezo.Auth.GooglePlay;

namespace Wellezo.Poker.Features.GooglePlayAchievements
{
    /// <summary>
    /// Winning a hand at a Jump table.
    /// </summary>
    public class JumpPokerAchievement : GooglePlayAchievement
    {
        public const string IdLever = "googlePlay.achievement.jumpPoker";

        public JumpPokerAchievement() : base(IdLever)
        {
        }
    }
}
